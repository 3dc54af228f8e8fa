// Stands in for the spreadsheet connectivity adapter's config entity, which the launcher stores with the engine.
namespace Sage.Core.Microsoft.Graph.Entities
{
    public class Config
    {
    }
}
