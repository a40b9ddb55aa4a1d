using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using ValneVio.SystemUtils;
using System.Windows;
using System.Windows.Controls;


namespace VelveZo.SystemUtils
{
    /// <summary>
    /// Static reflection helpers that find and construct types by parent class or interface.
    /// </summary>
    public class InheritedFinder
    {
        public static Assembly ApplicationAssembly;

        /// <summary>
        /// The assembly's types; those that can't be loaded (a base class in an absent assembly,
        /// such as WPF under Mono) are left out.
        /// </summary>
        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>
        /// Find all types inherited from given parent type. Searches from assembly that calls this.
        /// </summary>
        /// <param name="parentType">Parent type. Inherited types must inherit from this type</param>
        /// <returns>Class Types inherited from parentType</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type[] FindInheritedTypes(Type parentType)
        {
            // GetCallingAssembly returns the assembly of the method that called this one.
            return FindInheritedTypes(parentType, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Find all types inherited from given parent type. Searches from given assembly.
        /// </summary>
        /// <param name="parentType">Parent type. Inherited types must inherit from this type</param>
        /// <param name="assembly">Assembly to search from</param>
        /// <returns>Class Types inherited from parentType</returns>
        public static Type[] FindInheritedTypes(Type parentType, Assembly assembly)
        {
            Type parentTP = parentType;
            Type[] types = GetLoadableTypes(assembly);
            // IsAssignableFrom also matches indirect descendants, abstract types and derived
            // interfaces. Only the parent type itself is excluded.
            return types.Where(childType => IsAssignable(parentTP, childType) && childType != parentTP).ToArray();
        }

        /// <summary>
        /// Where the runtime lists a type whose base can't be loaded (WPF under Mono), that type
        /// is left out like in GetLoadableTypes.
        /// </summary>
        private static bool IsAssignable(Type parentType, Type childType)
        {
            try
            {
                return parentType.IsAssignableFrom(childType);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// Find all types inherited from given parent type, searches from given assembly and constructs instances.
        /// Works only for children classes with default constructors (no parameters). Generic version for simplified usage.
        /// </summary>
        /// <typeparam name="T">Parent type. Inherited types must inherit from this type</typeparam>
        /// <returns>List of instances of child classes inherited from parent class T.</returns>
        public static List<T> GetAllChildrenInstances<T>(Assembly assembly)
        {
            var list = new List<T>();

            foreach (Type type in FindInheritedTypes(typeof(T), assembly))
            {
                try
                {
                    // Abstract types, interfaces and types without a public parameterless
                    // constructor throw here. They are logged and skipped, so one failure does not
                    // stop the rest.
                    T instance = (T)Activator.CreateInstance(type);
                    list.Add(instance);
                }
                catch (Exception ex)
                {
                    EZLogger.Info("Failed to create instance of type " + type.ToString() + ", Reason:" + ex.Message);
                }
            }

            return list;
       }
        

        /// <summary>
        /// Find all types with given interface
        /// </summary>
        /// <param name="requiredInterface">Required interface</param>
        /// <returns>Types which implements given interface. Searches in all loaded assemblies</returns>
        public static Type[] FindInheritedFromInterface(Type requiredInterface)
        {
            // Results from each loaded assembly are appended in the order GetAssemblies returns
            // them. Null is returned only if there are no assemblies.
            Type[] arr = null;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (arr == null)
                {
                    arr = FindInheritedFromInterface(requiredInterface, assembly);
                }
                else
                {
                    Type[] dest = FindInheritedFromInterface(requiredInterface, assembly);
                    int old = arr.Length;
                    // The array grows and then the new results are copied in after the old ones.
                    // For example, 3 existing and 2 new give a length of 5, with the copy starting
                    // at index 3.
                    Array.Resize<Type>(ref arr, old + dest.Length);
                    Array.Copy(dest, 0, arr, old, dest.Length);
                }
            }
            return arr;

        }

        /// <summary>
        /// Find all types with given interface
        /// </summary>
        /// <param name="requiredInterface">Required interface</param>
        /// <param name="assembly">Assembly to search from</param>
        /// <returns>Types which implements given interface</returns>
        public static Type[] FindInheritedFromInterface(Type requiredInterface, Assembly assembly)
        {
            Type[] allTypes = GetLoadableTypes(assembly);
            ArrayList typesWithInterface = new ArrayList();

            for (int typeCounter = 0; typeCounter < allTypes.Length; typeCounter++)
            {
                // GetInterfaces includes inherited interfaces. Subclasses of an implementer, and
                // interfaces extending the required one, therefore match too. Matching uses exact
                // Type equality, so a closed generic interface does not match its open definition.
                foreach (Type implementedInterface in allTypes[typeCounter].GetInterfaces())
                {
                    //check the list of the interfaces that current type implement    
                    if (implementedInterface == requiredInterface)
                    {
                        //interface found
                        typesWithInterface.Add(allTypes[typeCounter]);
                    }
                }
            }

            //Convert ArrayList to array
            Type[] found = new Type[typesWithInterface.Count];
            for (int counter = 0; counter < typesWithInterface.Count; counter++)
            {
                found[counter] = (Type)typesWithInterface[counter];
            }

            return found;
        }

        /// <summary>
        /// Constructs instance of inherited child type from parent class.
        /// </summary>
        /// <param name="parentType">Parent class type</param>
        /// <param name="assembly">Assembly to search child type from</param>
        /// <param name="typeName">Name of child type</param>
        /// <param name="instance">Constructed instance which is inheritor of parent class</param>
        /// <returns>True if suitable instance is created, else false</returns>
        public static bool ConstructInheritedInstance(Type parentType, 
                                                        Assembly assembly,
                                                        string typeName,
                                                        out object instance)
        {
            Type[] matches;
            // Interfaces are matched through their implementers, and classes through
            // assignability.
            if (parentType.IsInterface)
            {
                matches = FindInheritedFromInterface(parentType, assembly);
            }
            else
            {
                matches = FindInheritedTypes(parentType, assembly);
            }

            foreach (Type type in matches)
            {
                // Only the simple Name is compared, without the namespace. When names repeat, the
                // first match in GetTypes order wins. Constructor failures are not caught here and
                // reach the caller.
                if (type.Name == typeName)
                {
                    instance = Activator.CreateInstance(type);
                    return true;
                }
            }
            instance = null;
            return false;

        }

        /// <summary>
        /// Constructs inherited from interface (not only child classes, but also inherited from parent interfaces)
        /// </summary>
        /// <param name="parentType">Parent type (or interface)</param>
        /// <param name="assembly">Assembly to search inherited types from</param>
        /// <param name="typeName">Name of child type</param>
        /// <param name="propertyName">Name of observed property</param>
        /// <param name="instance">Out - fills constructed type</param>
        /// <returns>True if suitable instances is created, else false</returns>
        public static bool ConstructInheritedInstance(Type parentType, Assembly assembly, string typeName, string propertyName,
                                                          out object instance)
        {
            Type[] matches;
            if (parentType.IsInterface)
            {
                matches = FindInheritedFromInterface(parentType, assembly);
            }
            else
            {
                matches = FindInheritedTypes(parentType, assembly);
            }

            return ConstructInheritedFromInterface(matches, typeName, propertyName, out instance);
        }

        /// <summary>
        /// Create instance of selected topology or GUITemplate
        /// </summary>
        /// <param name="parentType">IHWInterface or IGUITemplate</param>
        /// <param name="assembly">Where parentType is defined</param>
        /// <param name="typeName">Type of topology or GUITemplate</param>
        /// <param name="instance">Constructed instance</param>
        /// <returns>True if instance constructed, false otherwise</returns> 
        [Obsolete("Not used anymore, ConstructInheritedInstance works for both interfaces and classes")]
        public static bool ConstructInheritedFromInterface(Type parentType, Assembly assembly, string typeName,
                                                           out object instance)
        {
            Type[] interfaceImplements = FindInheritedFromInterface(parentType, assembly);
            foreach (Type type in interfaceImplements)
            {
                if (type.Name == typeName)
                {
                    instance = Activator.CreateInstance(type);
                    return true;
                }
            }
            instance = null;
            return false;
        }


        /// <summary>
        /// Constructs instance of type implementing given interface whose property has given value.
        /// </summary>
        /// <param name="parentType">Required interface</param>
        /// <param name="assembly">Assembly to search from</param>
        /// <param name="typeName">Expected value of the property</param>
        /// <param name="propertyName">Name of observed property</param>
        /// <param name="instance">Constructed instance</param>
        /// <returns>True if suitable instance is created, else false</returns>
        [Obsolete("Not used anymore, ConstructInheritedInstance works for both interfaces and classes")]
        public static bool ConstructInheritedFromInterface(Type parentType, Assembly assembly, string typeName, string propertyName,
                                                           out object instance)
        {
            Type[] interfaceImplements = FindInheritedFromInterface(parentType, assembly);

            return ConstructInheritedFromInterface(interfaceImplements, typeName, propertyName, out instance);
        }

        private static bool ConstructInheritedFromInterface(Type[] interfaceImplements, string typeName, string propertyName,
                                                            out object instance)
        {
            // An empty candidate list returns false without logging.
            if (interfaceImplements.Length == 0)
            {
                instance = null;
                return false;
            }

            foreach (Type type in interfaceImplements)
            {
                // Each candidate must be constructed before its property can be read, because the
                // value comes from an instance property.
                try
                {
                    // Create instance
                    instance = Activator.CreateInstance(type);
                }
                catch (MissingMethodException) 
                {
                    // Only MissingMethodException is skipped. Any other exception from
                    // construction reaches the caller.
                    continue;
                }

                // Get its member
                PropertyInfo info = instance.GetType().GetProperty(propertyName);

                // Property doesnt exist
                if (info == null)
                {
                    EZLogger.Error("Property " + propertyName + " within class " + type.Name + " is missing!");
                    continue;
                }

                // Property found and it has same value -> gotcha!
                if ((string)info.GetValue(instance, null) == typeName)
                {
                    // Instance still holds the matching object built in this iteration.
                    return true;
                }
            }
            EZLogger.Error("Type [" + typeName + ":" + propertyName + "] Not Found");
            // Instance is reset so that the last non-matching candidate is not returned.
            instance = null;
            return false;
        }
    }





}
