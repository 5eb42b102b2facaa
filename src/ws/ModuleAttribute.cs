/*
 * Gives a class a module name, as "Default" on DefaultCheckerManagerFactory.
 */
using System;

namespace jp.co.belnoria.ws
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
