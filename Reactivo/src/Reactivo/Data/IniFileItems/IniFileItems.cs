using ValneVio.IniFile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Reactivo.Data.IniFileItems
{
    /// <summary>
    /// Holds all ini file items
    /// </summary>
    internal class IniFileItems
    {
        /// <summary>
        /// Creates an instance of every ini file item
        /// </summary>
        public IniFileItems()
        {
            //Search for all Types, which implement IIniFileItem
            var infc = VelveZo.SystemUtils.InheritedFinder.FindInheritedFromInterface(typeof(IIniFileItem2), Assembly.GetExecutingAssembly());
            foreach (var t in infc)
            {
                // Each item type needs a public parameterless constructor, or CreateInstance
                // throws.
                IIniFileItem2 obj = (IIniFileItem2)Activator.CreateInstance(t);
                items.Add(obj);
            }
        }

        /// <summary>
        /// Returns a specific item
        /// </summary>
        public T GetItem<T>() where T : IIniFileItem2
        {
            // Matches the exact type only, not subclasses; First throws InvalidOperationException
            // if nothing matches.
            return (T)items.First(x => x.GetType() == typeof(T));
        }

        /// <summary>
        /// All items
        /// </summary>
        public List<IIniFileItem2> Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// All items
        /// </summary>
        private List<IIniFileItem2> items = new List<IIniFileItem2>();
    }
}
