/*
 * Attribute that marks the private instance fields XmlSaveObject.Save writes out; SaveName becomes
 * the element tag, and ChildName and SaveStringAsPath change how collections and strings are
 * stored.
 */
using System;

namespace ValneVio.Xml
{
    //https://stackoverflow.com/questions/6260510/how-to-write-an-attribute-to-modify-an-objects-property
    public class XmlStclSerialized : System.Attribute
    {
        private string saveName;
        /// <summary>
        /// When non-empty, collection items go as ChildName elements inside one SaveName element;
        /// otherwise each item is its own SaveName element.
        /// </summary>
        private string childName;
        private double minValue = double.MinValue;
        private double maxValue = double.MaxValue;
        /// <summary>
        /// NaN never equals itself, so an unset default must be tested with double.IsNaN.
        /// </summary>
        private double defaultValue = double.NaN;

        private Boolean storeAsPath = false;

        private Boolean isRequired = false;

        public XmlStclSerialized() { }

        public XmlStclSerialized(string saveName)
        {
            this.SaveName = saveName;
        }

        public string SaveName
        {
            get { return saveName; }
            set { saveName = value; }
        }
        public string ChildName
        {
            get { return childName; }
            set { childName = value; }
        }
        public double MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }
        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }
        public double DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public bool SaveStringAsPath { get => storeAsPath; set => storeAsPath = value; }
        public bool IsRequired { get => isRequired; set => isRequired = value; }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(SaveName);
            // With SaveName "Pos" and ChildName "Item" this gives "Pos and child Name Item"; an
            // empty ChildName gives just "Pos".
            if (!String.IsNullOrEmpty(ChildName))
            {
                sb.Append(" and child Name " + ChildName);
            }
            return sb.ToString();
        }
    }

}
