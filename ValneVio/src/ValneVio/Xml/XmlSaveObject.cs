using ValneVio.SystemUtils;
using ValneVio.SystemUtils.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml;

namespace ValneVio.Xml
{
    public static class XmlSaveObject
    {
        /// <summary>
        /// The element is attached to the parent only after the object saved; a failed save throws
        /// from Save before anything is appended.
        /// </summary>
        public static bool CreateElemAndSave(object o, String nodeName, XmlSaveFile saveFile, XmlElement parent, SimpleLog sl = null)
        {
            // Node
            var currentElement = saveFile.XmlDoc.CreateElement(nodeName);

            if (Save(o, saveFile, currentElement, sl))
            {
                parent.AppendChild(currentElement);
                return true;
            }
            return false;
        }

        public static bool Save(object o, XmlSaveFile saveFile, XmlElement parent, SimpleLog sl = null)
        {
            // A null object writes nothing and counts as success.
            if (o == null)
                return true;

            if (sl == null)
                sl = new SimpleLog();

            XmlStclSerialized att = null;

            Boolean success = true;

            Type type = o.GetType();
            // Walks from the runtime type up through each base class, stopping at Object or
            // ValueType, so private fields declared on ancestors are saved too; GetFields with
            // DeclaredOnly semantics per level is needed because private inherited fields are not
            // returned from the derived type.
            for (; type != typeof(Object) && type != typeof(ValueType); type = type.BaseType)
            {
                 // Still classes to serialized

                var fieldValueOptions = type.GetFields(
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(field =>
                         Attribute.IsDefined(field, typeof(XmlStclSerialized)));

                Boolean hasAtLeastOnePropertyToSave = false;

                foreach (var fieldValue in fieldValueOptions)
                {
                    hasAtLeastOnePropertyToSave = true;
                    att = (XmlStclSerialized)fieldValue.GetCustomAttribute(typeof(XmlStclSerialized));


                    var fieldObject = fieldValue.GetValue(o);

                    if (fieldObject == null)
                    {
                        continue;
                    }

                    var fieldType = fieldObject.GetType();
                    // Strings are checked after this test, so a string field reaches this branch
                    // only if TypeUtils excludes it from enumerable types.
                    if (TypeUtils.IsEnumerableType(fieldType))
                    {
                        // Is collection!
                        var currentElement = parent;

                        var tag = att.SaveName;
                        // Without a ChildName the items are written directly under the parent,
                        // each tagged with SaveName; with one, they are wrapped in a SaveName
                        // element and tagged ChildName.
                        if (!string.IsNullOrEmpty(att.ChildName))
                        {
                            // <att.SaveName>
                            //   <att.ChildName>
                            currentElement = saveFile.XmlDoc.CreateElement(att.SaveName);
                            parent.AppendChild(currentElement);
                            tag = att.ChildName;
                        }

                        // Collection Save
                        var array = (IEnumerable)fieldValue.GetValue(o);
                        if (array != null)
                        {
                            foreach (object objElem in array)
                            {
                                // Node
                                var newElt = saveFile.XmlDoc.CreateElement(tag);

                                // A null entry still produces an empty element so the list keeps
                                // its count and positions.
                                if (objElem == null)
                                {
                                    currentElement.AppendChild(newElt);
                                    continue;
                                }


                                if (!xSPR(objElem, saveFile, newElt, att, sl))
                                {
                                    // The element type of an array, otherwise the first generic
                                    // argument, is checked; a non-generic collection field would
                                    // throw here because GetGenericArguments is empty.
                                    if ((fieldType.IsArray ? fieldType.GetElementType() : fieldType.GetGenericArguments()[0]).IsAbstract)
                                    {
                                        // Save also the type if needed
                                        newElt.SetAttribute(
                                            "Type", objElem.GetType().Name);
                                    }

                                    // Class object
                                    if (!Save(objElem, saveFile, newElt, sl))
                                    {
                                        success = false;
                                        sl.Error("XmlSaveObject.Save : Failed to save array element " +
                                                att.SaveName + " of type " + objElem.GetType().ToString());
                                        // The failed element is not appended, so the saved list is
                                        // shorter than the field's collection.
                                        continue; // go on for other elements
                                    }
                                }
                                currentElement.AppendChild(newElt);
                            }
                        }
                    }
                    else
                    {
                        // Is a single Element! -> Save its value in XML or go recursive if class object

                        // <att.SaveName>
                        //     <att.ChildName>
                        var fieldElem = saveFile.XmlDoc.CreateElement(att.SaveName);

                        if (xSPR(fieldObject, saveFile, fieldElem, att, sl))
                        {
                            parent.AppendChild(fieldElem);
                            continue;
                        }

                        // Class object
                        var classElem = saveFile.XmlDoc.CreateElement(att.SaveName);
                        if (!Save(fieldObject, saveFile, classElem, sl))
                        {
                            success = false;
                            sl.Error("XmlSaveObject.Save : Failed to save element " +
                                    att.SaveName + " of type " + fieldType.ToString());
                            continue;
                        }
                        parent.AppendChild(classElem);
                    }
                }

                // Every class in the hierarchy below Object must declare at least one marked
                // field, otherwise the whole save fails, even when a derived level has fields.
                if (!hasAtLeastOnePropertyToSave)
                {
                    sl.Error("XmlSaveObject.Save : Error no property to save for class " + type.ToString());
                    success = false;
                }
            }


            // Failures are collected across all fields first so the log lists every problem, then
            // raised together; a false return is therefore never seen by callers.
            if (!success)
            {
                throw new Exception(sl.ToString());
            }
            return success;
        }

        /// <summary>
        /// Writes types that need no recursion directly into fieldElem and returns true; false
        /// means the caller must treat the value as a class object.
        /// </summary>
        private static bool xSPR(object fieldObject, XmlSaveFile xmlFile, XmlElement fieldElem, XmlStclSerialized att, SimpleLog sl)
        {
            Type fieldType = fieldObject.GetType();
            // Numeric values use ToString with the thread culture XmlFile.Init set (invariant), so
            // the decimal separator in the file is always a point.
            if (TypeUtils.IsNumericType(fieldType))
            {
                // simple object like int,string with no children in the XML 
                // Save its value in XML
                fieldElem.InnerText = fieldObject.ToString();
                return true;
            }
            else
            {
                if (fieldType == typeof(System.Windows.Point))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveWPFPoint(xmlFile, fieldElem, (System.Windows.Point)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Windows.Vector))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveWPFVector(xmlFile, fieldElem, (System.Windows.Vector)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Windows.Rect))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveWPFRect(xmlFile, fieldElem, (System.Windows.Rect)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Windows.Size))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveWPFSize(xmlFile, fieldElem, (System.Windows.Size)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Drawing.RectangleF))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveRectangleF(xmlFile.XmlDoc, fieldElem, (System.Drawing.RectangleF)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Drawing.PointF))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SavePointF(xmlFile.XmlDoc, fieldElem, (System.Drawing.PointF)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Drawing.Point))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SavePoint(xmlFile.XmlDoc, fieldElem, (System.Drawing.Point)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Drawing.Color))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveColor(xmlFile.XmlDoc, fieldElem, (System.Drawing.Color)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(System.Net.IPAddress))
                {
                    // Stored as raw address bytes, four for IPv4 and sixteen for IPv6.
                    System.Net.IPAddress ad = (System.Net.IPAddress)fieldObject;
                    byte[] bad = ad.GetAddressBytes();
                    XmlUtils.SaveByteArray(xmlFile.XmlDoc, fieldElem, bad);
                    return true;
                }
                else if (fieldType == typeof(ValneVio.Performance.ColorRGBW))
                {
                    /// simple object like Soltetix type with children that are just values ex x,y
                    XmlUtils.SaveRGBWColor(xmlFile.XmlDoc, fieldElem, (ValneVio.Performance.ColorRGBW)fieldObject);
                    return true;
                }
                else if (fieldType == typeof(bool))
                {
                    fieldElem.InnerText = fieldObject.ToString();
                    return true;
                }
                else if (fieldType == typeof(string))
                {
                    // The path is stored relative to the save file's name when possible so the
                    // files can move together.
                    if (att.SaveStringAsPath)
                    {
                        XmlUtils.StoreRelativePathIfPossibleNoElemCreation(xmlFile.XmlDoc,
                            fieldElem,
                            fieldObject.ToString(),
                            xmlFile.FileName);
                    }
                    else
                    {
                        fieldElem.InnerText = fieldObject.ToString();
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
