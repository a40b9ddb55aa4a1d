/*
 * Fills an object's fields from XML by reflection. Load walks the object's class chain, matches
 * each marked non-public field to child nodes by the attribute's SaveName, and fills the field
 * from the matching node. ConstructObjByTypeFromXml turns one node into a value: it handles enums,
 * numbers with range clamping, geometry, color and bool types through XmlUtils, strings, IP
 * addresses, and, for any other class, a new instance filled by a recursive Load. Lists get
 * elements appended, and arrays are rebuilt one element at a time. Problems go into a shared
 * SimpleLog, and missing required fields make Load throw with that log's text.
 */
using ValneVio.Performance;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.Log;
using VelveZo.SystemUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using Color = System.Drawing.Color;
using System.Xml;

namespace ValneVio.Xml
{
    /// <summary>
    /// Fills fields marked with XmlStclSerialized from child nodes, matching each attribute's
    /// SaveName to a node name.
    /// </summary>
    public static class XmlLoadObject
    {
        /// <summary>
        /// Returns true, or the result of InitAfterLoad when the object implements that hook.
        /// Missing data does not produce false; Load throws instead. A null log is replaced by a
        /// new one, and nested calls pass the caller's log on so messages accumulate in one place.
        /// </summary>
        public static bool Load(object o, XmlLoadFile xlf, XmlNode parent, SimpleLog sl = null)
        {
            if (sl == null)
            {
                sl = new SimpleLog();
            }

            // The before-hook runs ahead of any field reset, so it can create the list instances
            // that element loading below appends to.
            if (o is IXmlLoadObjectInitBefore)
            {
                (o as IXmlLoadObjectInitBefore).InitBeforeLoad();
            }

            XmlStclSerialized att;

            //- walk up the inheritance tree
            var type = o.GetType();
            bool result = true;
            // Starts at the runtime type and climbs through the base types, stopping before
            // System.Object. DeclaredOnly keeps each level to its own fields, so no field is
            // visited twice, and only non-public instance fields are considered.
            while (type != typeof(object))
            {
                var fields = type.GetFields(
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                   .Where(f => Attribute.IsDefined(f, typeof(XmlStclSerialized)));
                foreach (var field in fields)
                {
                    // Arrays are reset to an empty array of the element type because elements are
                    // appended as nodes are found. The old array's elements are also cleared,
                    // which any other holder of that array will see. Lists are not reset, so their
                    // existing items stay.
                    if (field.FieldType.IsArray)
                    {
                        Array preValue = (Array)field.GetValue(o);
                        Array newValue = Array.CreateInstance(field.FieldType.GetElementType(), 0);

                        if (preValue != null)
                        {
                            Array.Clear(preValue, 0, preValue.Length);
                        }
                        field.SetValue(o, newValue);
                    }
                }

                //- go through each field in the object
                {
                    List<XmlStclSerialized> loadedXmlAttributes = new List<XmlStclSerialized>();
                    // Every child node is compared with every marked field by exact name. A node
                    // can therefore fill several fields that share one SaveName, and a plain field
                    // matched by repeated nodes ends up with the last node's value.
                    foreach (XmlNode childNode in parent.ChildNodes)
                    {
                        foreach (var field in fields)
                        {
                            att = (XmlStclSerialized)field.GetCustomAttribute(typeof(XmlStclSerialized));
                            if (att.SaveName != childNode.Name)
                            {
                                continue;
                            }

                            if (TypeUtils.IsEnumerableType(field.FieldType))
                            {
                                // With ChildName set, only grandchildren of that name become
                                // elements. For example, SaveName Items and ChildName Item turn
                                // <Items><Item/><Item/><Other/></Items> into two elements.
                                if (!string.IsNullOrEmpty(att.ChildName))
                                {
                                    foreach (XmlNode childChildNode in childNode.ChildNodes)
                                    {
                                        if (childChildNode.Name != att.ChildName)
                                            continue;

                                        if (!LoadOneXmlNode(o, field, xlf, childChildNode, att, sl))
                                        {
                                            sl.Error("failed to recognvize xml node " + att.SaveName);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without ChildName the matched node itself is one element, so
                                    // each repeated sibling node with the SaveName adds one
                                    // element.
                                    if (!LoadOneXmlNode(o, field, xlf, childNode, att, sl))
                                    {
                                        sl.Error("failed to recognvize xml node " + att.SaveName);
                                    }
                                }
                            }
                            else
                            {
                                object obj = ConstructObjByTypeFromXml(field.FieldType, att, xlf, childNode, sl);

                                // A failed conversion skips the bookkeeping below, so a required
                                // field whose node cannot be parsed counts as missing.
                                if (obj == null)
                                {
                                    sl.Error("failed to load xml information " + att.SaveName);
                                    continue;
                                }

                                field.SetValue(o, obj);
                            }
                            // Reached for enumerable fields even when some elements failed, so a
                            // collection node that is present satisfies IsRequired.
                            loadedXmlAttributes.Add(att);
                        }
                    }

                    foreach (var field in fields)
                    {
                        att = (XmlStclSerialized)field.GetCustomAttribute(typeof(XmlStclSerialized));
                        // Contains uses Attribute equality, which compares the attributes' field
                        // values, so the attribute read again here matches the one recorded while
                        // matching nodes.
                        if (att.IsRequired && !loadedXmlAttributes.Contains(att))
                        {
                            result = false;
                            sl.Error("fail load required data " + att.SaveName);
                        }
                    }

                    // The check runs once per class level, so a missing required field in a
                    // derived class throws before any base-class field is loaded. The exception
                    // message is the whole log up to that point.
                    if (!result)
                    {
                        throw new Exception(sl.ToString());
                    }
                }

                type = type.BaseType;
            }
            // The after-hook runs once, after all class levels, and its return value becomes
            // Load's result.
            if (o is IXmlLoadObjectInitAfter)
            {
                result = (o as IXmlLoadObjectInitAfter).InitAfterLoad();
            }

            return result;
        }

        // It just add one new element what is made from xml node.
        private static bool LoadOneXmlNode(
            object parent,
            FieldInfo field,
            XmlLoadFile xlf,
            XmlNode childNode,
            XmlStclSerialized att, SimpleLog sl)
        {
            // Tries the field's current value as a generic list first, then the field as an array.
            // Returns false, with the error logged, only when neither path stores the element.
            if (!LoadListFieldOfParentObject(field.GetValue(parent), xlf, childNode, att, sl)
                && !LoadArrayFieldOfParentObject(parent, field, xlf, childNode, att, sl))
            {
                sl.Error(@"failed to load xml information " + att.SaveName);
                return false;
            }

            return true;
        }

        // add element to list
        private static bool LoadListFieldOfParentObject(
            object parentFieldOfValueAsList,
            XmlLoadFile xlf,
            XmlNode childNode,
            XmlStclSerialized att, SimpleLog sl)
        {
            // A null field value fails this test, so a list field must already hold an instance
            // when Load reaches it.
            if (!(parentFieldOfValueAsList is IList))
                return false;

            // The element type is the first generic argument of the list's runtime type; for
            // example, List<Rect> gives Rect. A non-generic IList such as ArrayList has no generic
            // argument and is refused.
            System.Type[] genericArgs = parentFieldOfValueAsList.GetType().GetGenericArguments();
            if (genericArgs.Length == 0)
            {
                return false;
            }
            Type fieldGenericArgType = genericArgs[0];

            object obj = ConstructObjByTypeFromXml(fieldGenericArgType, att, xlf, childNode, sl); 
            if (obj == null)
            {
                sl.Error(@"failed to load xml information " + fieldGenericArgType.ToString() + ", type:" + att.SaveName);
                return false;
            }

            ((IList)parentFieldOfValueAsList).Add(obj);
            return true;
        }

        // add element to array
        private static bool LoadArrayFieldOfParentObject(
            object parent, FieldInfo field,
            XmlLoadFile xlf, XmlNode childNode, XmlStclSerialized att, SimpleLog sl)
        {
            if (!field.FieldType.IsArray)
            {
                return false;
            }

            Type fieldGenericArgType = field.FieldType.GetElementType();
            object obj = ConstructObjByTypeFromXml(fieldGenericArgType, att, xlf, childNode, sl);
            if (obj == null)
            {
                sl.Error(@"failed to load xml information " + fieldGenericArgType.ToString() + ", type:" + att.SaveName);
                return false;
            }

            Array preValue = (Array)field.GetValue(parent);
            // Each element costs a new array one slot longer than the old one, copied over with
            // the new element placed last. For example, a 2-element array becomes 3 elements with
            // the new one at index 2.
            int newArrayLength = 1 + (preValue == null ? 0 : preValue.Length);
            Array newValue = Array.CreateInstance(fieldGenericArgType, newArrayLength);

            if (preValue != null)
            {
                preValue.CopyTo(newValue, 0);
            }

            newValue.SetValue(obj, newArrayLength - 1);
            field.SetValue(parent, newValue);
            return true;
        }

        private static object ConstructObjByTypeFromXml(Type classType, XmlStclSerialized att,
            XmlLoadFile xlf, XmlNode childNode, SimpleLog sl)
        {
            // Comma-separated names are parsed one by one and OR-ed into an int, so "Read,Write"
            // with Read = 1 and Write = 2 gives 3. Empty text yields one empty name, which
            // Enum.Parse rejects, so null is returned.
            if (classType.IsEnum)
            {
                int value;
                string[] enumNames = childNode.InnerText.Split(',');
                value = 0;

                for(int iEnum = 0; iEnum < enumNames.Length; ++iEnum)
                {
                    try
                    {
                        // The unboxing cast needs an enum whose underlying type is int; any other
                        // underlying type throws here, which is logged and yields null.
                        int temp = (int)Enum.Parse(classType, enumNames[iEnum]);
                        value |= temp;
                    }
                    catch (Exception e)
                    {
                        sl.Error(e.ToString());
                        return null;
                    }
                }

                return Enum.ToObject(classType, value);
            }
            else if (TypeUtils.IsNumericType(classType))
            {
                // double.TryParse uses the current culture, which Open and the document
                // constructor of XmlLoadFile switch to invariant, so "1.5" reads as 1.5.
                var value = double.NaN;

                if (!double.TryParse(childNode.InnerText, out value))
                {
                    return null;
                }

                // Values outside [MinValue, MaxValue] are replaced with DefaultValue and logged as
                // info, not as an error; with range 0..100, "150" loads as the default. NaN passes
                // this check because both comparisons are false.
                if (value < att.MinValue || att.MaxValue < value)
                {
                    sl.Info("Incorrect range of value in xml file " + att.SaveName
                        + " setting value is " + value.ToString()
                        + " will be set to " + att.DefaultValue.ToString());

                    value = att.DefaultValue;
                }

                // For integral targets Convert.ChangeType rounds to nearest with ties to even, so
                // 2.5 becomes 2 and 3.5 becomes 4. A value too large for the target type, or NaN,
                // throws OverflowException out of Load.
                return Convert.ChangeType(value, classType);
            }
            else if (classType == typeof(System.Windows.Point))
            {
                var value = new System.Windows.Point();
                // This branch and the geometry, color and bool branches below share one pattern: a
                // default value is filled by the matching XmlUtils reader, and a false return is
                // logged and turned into null.
                if (!XmlUtils.TryToLoadWPFPoint(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load windows.point " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(Vector))
            {
                var value = new System.Windows.Vector();
                if (!XmlUtils.TryToLoadWPFVector(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load windows.vector " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(System.Windows.Rect))
            {
                var value = new System.Windows.Rect();
                if (!XmlUtils.TryToLoadWPFRect(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load windows.rect " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(System.Windows.Size))
            {
                var value = new System.Windows.Size();
                if (!XmlUtils.TryToLoadWPFSize(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load windows.size " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(RectangleF))
            {
                var value = new RectangleF();
                if (!XmlUtils.TryToLoadRectangeF(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load rectangleF " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(PointF))
            {
                var value = new PointF();
                if (!XmlUtils.TryToLoadPointF(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load pointF " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(Color))
            {
                var value = new Color();
                if (!XmlUtils.TryToLoadColor(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load color " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(Rectangle))
            {
                var value = new Rectangle();
                if (!XmlUtils.TryToLoadRectange(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load rectangle " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(ColorRGBW))
            {
                var value = new ColorRGBW();
                if (!XmlUtils.TryToLoadRGBWColor(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load ColorRGBW " + att.SaveName);
                    return null;
                }
                return value;
            }
            else if (classType == typeof(bool))
            {
                var value = false;
                if (!XmlUtils.TryToLoadBool(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load bool " + att.SaveName);
                    return null;
                }

                return value;
            }
            else if (classType == typeof(string))
            {
                // With SaveStringAsPath, the node and the XML file's name go to
                // XmlUtils.GetPathFromNode; if that call returns false, the raw inner text is
                // returned instead.
                if (att.SaveStringAsPath)
                {
                    string path = childNode.InnerText;
                    if (!XmlUtils.GetPathFromNode(childNode, xlf.FileName, out path))
                    {
                        return childNode.InnerText;
                    }
                    else
                    {
                        return path;
                    }
                }
                else
                {
                    return childNode.InnerText;
                }
            }
            else if (classType == typeof(IPAddress))
            {
                byte[] byteData = null;
                if (!XmlUtils.TryToLoadByteArray(childNode, att.SaveName, ref byteData))
                {
                    sl.Error("failed to load bytes " + att.SaveName);
                    return null;
                }
                // IPAddress needs exactly 4 or 16 bytes; any other length throws
                // ArgumentException, which is not caught here.
                return new IPAddress(byteData);
            }
            else
            {
                object obj = null;
                // Interfaces also report IsAbstract, so interface-typed fields need the Type
                // attribute as well.
                if (classType.IsAbstract)
                {
                    string typeId;
                    // An abstract type needs the "Type" attribute XmlSaveObject writes to choose the
                    // concrete class. That class is looked up in the application's assembly.
                    if (!XmlUtils.GetNodeAttribute(childNode, "Type", out typeId))
                    {
                        sl.Error("Can not construct type of inherited class from xml " + classType.ToString());
                        return null;
                    }

                    InheritedFinder.ConstructInheritedInstance(classType, InheritedFinder.ApplicationAssembly ?? Assembly.GetEntryAssembly(), typeId, out obj);
                }
                else
                {
                    // Requires a public parameterless constructor; without one,
                    // Activator.CreateInstance throws and the exception leaves Load uncaught.
                    obj = Activator.CreateInstance(classType);
                }

                if (obj == null)
                {
                    sl.Error("Can not construct custom type from xml " + classType.ToString());
                    return null;
                }

                // The nested object is filled from this node's own children using the same log, so
                // the recursion follows the XML nesting.
                if (!Load(obj, xlf, childNode, sl))
                {
                    sl.Error("Can not construct custom type from xml " + classType.ToString());
                    return null;
                }

                return obj;
            }
        }

        // 이 함수는 childNode 아래에 node들에 대한 함수이다
        private static bool LoadOneXmlChildNode(object parent, System.Reflection.FieldInfo field,
            XmlStclSerialized att, XmlLoadFile xlf, XmlNode childNode, SimpleLog sl)
        {
            // Sets the field directly from the node for numeric, PointF, bool, RectangleF and
            // Rectangle types, using the same range clamping as ConstructObjByTypeFromXml.
            // Enumerable fields go to the list overload and then the array overload below, and
            // other primitive types are refused with an error.
            if (TypeUtils.IsNumericType(field.FieldType))
            {
                double value = double.NaN;
                if (!double.TryParse(childNode.InnerText, out value))
                {
                    return false;
                }

                if (value < att.MinValue || att.MaxValue < value)
                {
                    sl.Info("Incorrect range of value in xml file " + att.SaveName
                        + " setting value is " + value.ToString()
                        + " will be set to " + att.DefaultValue.ToString());

                    value = att.DefaultValue;
                }

                field.SetValue(parent, Convert.ChangeType(value, field.FieldType));
            }
            else if (TypeUtils.IsEnumerableType(field.FieldType))
            {
                if (LoadListFieldOfParentObject(att, xlf, childNode, field.GetValue(parent), sl))
                {
                    return true;
                }
                else if (LoadArrayFieldOfParentObject(parent, att, xlf, childNode, field, sl))
                {
                    return true;
                }

                sl.Error("failed to load xml information " + att.SaveName);
                return false;
            }
            else if (field.FieldType == typeof(PointF))
            {
                var value = new PointF();
                if (!XmlUtils.TryToLoadPointF(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load pointF " + att.SaveName);
                    return false;
                }

                field.SetValue(parent, value);
            }
            else if (field.FieldType == typeof(bool))
            {
                bool value = false;
                if (!XmlUtils.TryToLoadBool(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load bool " + att.SaveName);
                    return false;
                }

                field.SetValue(parent, value);
            }
            else if (field.FieldType == typeof(RectangleF))
            {
                var value = new RectangleF();
                if (!XmlUtils.TryToLoadRectangeF(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load rectangleF " + att.SaveName);
                    return false;
                }

                field.SetValue(parent, value);
            }
            else if (field.FieldType == typeof(Rectangle))
            {
                var value = new Rectangle();
                if (!XmlUtils.TryToLoadRectange(childNode, att.SaveName, ref value))
                {
                    sl.Error("failed to load rectangle " + att.SaveName);
                    return false;
                }

                field.SetValue(parent, value);
            }
            else if (field.FieldType.IsPrimitive)
            {
                sl.Error("failed to load xml information " + att.SaveName + ", it can't be " + field.FieldType.ToString());
                return false;
            }
            else
            {
                if (Load(parent, xlf, childNode, sl))
                {
                    return true;
                }

                sl.Error("failed to load xml information " + att.SaveName);
                return false;
            }

            return true;
        }

        private static bool LoadArrayFieldOfParentObject(object parent, XmlStclSerialized att,
            XmlLoadFile xlf, XmlNode node, System.Reflection.FieldInfo field, SimpleLog sl)
        {
            // Without ChildName the node itself becomes one element. Otherwise each child with
            // that name is appended, and true is returned even when some of them fail to load;
            // those are simply not added.
            if (!field.FieldType.IsArray)
            {
                return false;
            }

            Type classElemType = field.FieldType.GetElementType();
            if (string.IsNullOrEmpty(att.ChildName))
            {
                return AddArrayElementFromXml(parent, field, classElemType, xlf, node);
            }

            foreach (XmlNode nodeChild in node.ChildNodes)
            {
                if (nodeChild.Name != att.ChildName)
                    continue;

                AddArrayElementFromXml(parent, field, classElemType, xlf, nodeChild);
            }

            return true;
        }

        private static bool AddArrayElementFromXml(object parent, FieldInfo field, Type classElemType,
            XmlLoadFile xlf, XmlNode node)
        {
            // Numeric elements are parsed from the node text with no range clamping. Any other
            // element type is created and filled by Load with a fresh log, so its messages do not
            // reach the caller's log.
            object objVal = Activator.CreateInstance(classElemType);

            if (TypeUtils.IsNumericType(classElemType))
            {
                double value = Double.NaN;
                if (!Double.TryParse(node.InnerText, out value))
                {
                    return false;
                }

                objVal = Convert.ChangeType(value, classElemType);
            }
            else if (!Load(objVal, xlf, node, null))
            {
                return false;
            }

            // Same grow-by-one append as the other array path: copy the old elements, then place
            // the new one last.
            Array preValue = (Array)field.GetValue(parent);
            int newArrayLength = 1 + (preValue == null ? 0 : preValue.Length);
            System.Array newValue = System.Array.CreateInstance(classElemType, newArrayLength);

            if (preValue != null)
            {
                preValue.CopyTo(newValue, 0);
            }
            newValue.SetValue(objVal, newArrayLength - 1);
            field.SetValue(parent, newValue);
            return true;
        }

        private static bool LoadListFieldOfParentObject(
            XmlStclSerialized att,
            XmlLoadFile xlf,
            XmlNode node,
            object parentList,
            SimpleLog sl)
        {
            // The element type is the list's first generic argument. Without ChildName the node
            // fills one new element; otherwise each matching child adds one, and children that
            // fail Load are logged and skipped while the method still returns true.
            var parentListObj = parentList as IList;
            if (parentListObj == null)
                return false;

            System.Type[] fieldArgTypes = parentList.GetType().GetGenericArguments();
            if (fieldArgTypes.Length == 0)
                return false;

            System.Type fieldArgType = fieldArgTypes[0];

            // 복합 시퀀스 Collection
            // FaceParams<ROI> m_vRois; 같은 경우에 해당
            if (string.IsNullOrEmpty(att.ChildName))
            {
                object obj = Activator.CreateInstance(fieldArgType);
                if (Load(obj, xlf, node, sl))
                {
                    parentListObj.Add(obj);
                    return true;
                }

                sl.Error("failed to load xml information " + att.SaveName);
                return false;
            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name != att.ChildName)
                {
                    continue;
                }

                object objVal = Activator.CreateInstance(fieldArgType);

                // A null log here makes Load create its own, so only the error line below reaches
                // the caller's log.
                if (Load(objVal, xlf, childNode, null))
                {
                    parentListObj.Add(objVal);
                }
                else
                {
                    sl.Error("List item is not valid value " + childNode.Name);
                }
            }

            return true;
        }
    }
}
