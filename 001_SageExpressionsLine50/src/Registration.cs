/*
 * COM-visible entry point that brings the expression library registry in line with the running
 * assembly. It drops entries whose type no longer loads, drops other assemblies registered under
 * this DLL's file name, and registers this assembly if it was not already present. Register always
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace Sage.Expressions.Line50
{
    [ComVisible(true)]
    [Guid("5BAB6A12-7939-337F-AD5A-310E3BAA3ADA")]
    public interface IExpressionRegistration
    {
        bool Register();
    }

    [ComVisible(true)]
    [Guid("1756C0EC-B39E-45AE-8F11-67DC985BB6F4")]
    public class Registration : IExpressionRegistration
    {
        [ComVisible(true)]
        public bool Register()
        {
            // Unregister any stale registrations 
            ExpressionLibraryRegistry reg = ExpressionLibraryRegistry.Current;
            var registered = reg.Registered;
            bool thisRegistered = false;
            List<string> deregister = new List<string>();
            // Removals are gathered first and applied after the loop, so the registry is not
            // changed while its Registered list is being enumerated.
            foreach (var registration in registered)
            {
                if (registration.Type == null)
                {
                    deregister.Add(registration.Filename);
                    continue;
                }
                var type = registration.Type;
                string file = Path.GetFileName(registration.Filename);
                // An entry with this DLL's file name that resolves to a different assembly is
                // treated as stale. Only the file name is compared, not the folder, and the
                // comparison is case-sensitive.
                if (file.CompareTo("Sage.Expressions.Line50.dll") == 0 && type.Assembly != typeof(Registration).Assembly)
                {
                    deregister.Add(registration.Filename);
                    continue;
                }
                
                if (type.Assembly == typeof(Registration).Assembly)
                {
                    thisRegistered = true;
                    continue;
                }
            }
            foreach (var filename in deregister)
            {
                reg.Unregister(filename);
            }
            if (!thisRegistered)
            {
                reg.Register(typeof(Registration).Assembly.Location);
            }
            return true;
        }

    }
}
