/*
 * Defines the document model edited in a property grid, together with the editors and attribute it
 * uses. MinMaxAttribute supplies the range for the numeric drop-down editor and for
 * NumericUpDownTypeConverter. SectionEditor opens a section picker and writes the chosen section,
 * and sometimes the document name, back into the document, its Props and the parent form's saved
 * config. PluginDocument mixes fixed properties with a dictionary of dynamic CustomProperty
 * entries, which its converter shows as extra grid rows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using RecognizeLib;
using System.Collections.Generic;
using RecognizeInterface;
using TeighaUtils;
using CoreCom;
using CommonPlugin;

namespace LogicPlugin
{
    /// <summary>
    /// Range and step for an integer property. The values are taken as ints and exposed as decimals
    /// so that NumericUpDown and the decimal clamp can use them directly.
    /// </summary>
    public class MinMaxAttribute : Attribute
    {
        private decimal m_min;
        private decimal m_max;
        private int m_increment;

        public MinMaxAttribute(int min, int max, int increment)
        {
            m_min = min;
            m_max = max;
            m_increment = increment;
        }

        public decimal Min
        {
            get
            {
                return m_min;
            }
        }
        public decimal Max
        {
            get
            {
                return m_max;
            }
        }
        public decimal Increment
        {
            get
            {
                return m_increment;
            }
        }

        /// <summary>
        /// Clamps to Max first and then to Min. With MinMax(0,300), 350 becomes 300 and -5 becomes
        /// 0. If Min were above Max, the result would be Min.
        /// </summary>
        public decimal PutInRange(decimal _value)
        {
            if (_value > Max)
            {
                _value = Max;
            }

            if (_value < Min)
            {
                _value = Min;
            }

            return _value;
        }
    }

    /// <summary>
    /// A drop-down NumericUpDown whose limits and step come from the property's MinMaxAttribute.
    /// </summary>
    public class NumericUpDownTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context,
                                         IServiceProvider provider,
                                         object value)
        {
            IWindowsFormsEditorService service =
              (IWindowsFormsEditorService)provider.GetService(
              typeof(IWindowsFormsEditorService));

            MinMaxAttribute minMax = (MinMaxAttribute)context.PropertyDescriptor.Attributes[typeof(MinMaxAttribute)];

            NumericUpDown nud = new NumericUpDown();
            nud.Minimum = minMax.Min;
            nud.Maximum = minMax.Max;
            nud.Value = (int)value; 
            nud.Increment = minMax.Increment;
 

            // The drop-down is shown only when the editor service exists and the value is an int.
            // Otherwise the value is returned unchanged.
            if (service != null && value is int)
            {
                service.DropDownControl(nud); 

                try
                {
                    // The decimal from the spinner is cast back to int. Because the step is an
                    // integer, the value stays whole unless the user types a fraction.
                    value =  (int)nud.Value; 
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            return value;
        }
    }

    /// <summary>
    /// Редактор раздела с выбором из дерева, представляющего сгенерированные данные
    /// </summary>
    public class SectionEditor : UITypeEditor
    {
        /// <summary>
        /// Static state shared by every SectionEditor. parentForm is the dialog owner and is where
        /// the config is saved, and Plugin is passed to the section form. Both must be set before a
        /// section is edited.
        /// </summary>
        public static fileTreeForm parentForm = null;

        public static AbstractPlugin Plugin;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(
          ITypeDescriptorContext context,
          IServiceProvider provider,
          object value)
        {
            // Get a reference to the Windows Forms editor service. 
            IWindowsFormsEditorService service =
              provider.GetService(
              typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            var pluginDocument = context.Instance as PluginDocument;

            var valueStr = value as string;

            // Editing needs the editor service, a string value and a PluginDocument instance. If
            // any is missing, the value is returned as it was.
            if (service != null && valueStr != null && pluginDocument != null)
            {
                // The second argument is true when the current section still equals the
                // automatically derived SectionAuto.
                using (var sectionForm = new sectionForm(Plugin, pluginDocument.Section == pluginDocument.SectionAuto))
                {
                    sectionForm.Value = valueStr;

                    // When a product id exists, the document-name property is appended after a
                    // backslash, so the form starts from the full section path including the
                    // document name.
                    if (!String.IsNullOrWhiteSpace(pluginDocument.ProductID) &&
                        pluginDocument.Props.ContainsKey("Имя документа в Pilot-ICE"))
                    {
                        sectionForm.Value += "\\" + pluginDocument.Props["Имя документа в Pilot-ICE"].Value;
                    }

                    sectionForm.SectionAuto = pluginDocument.SectionAuto;

                    sectionForm.pluginDocument = pluginDocument;
                    if (sectionForm.ShowDialog(parentForm) == DialogResult.OK)
                    {
                        value = sectionForm.Value;

                        // With a parent uid, the document-name property is reset to
                        // defaultDocumentName and the section is stored. The config is saved only
                        // when the section or its guid actually changed, and then the publication
                        // is re-evaluated.
                        if (!String.IsNullOrWhiteSpace(pluginDocument.parentUid) &&
                            pluginDocument.Props.ContainsKey("Имя документа в Pilot-ICE"))
                        {
                            pluginDocument.Props["Имя документа в Pilot-ICE"].Value = pluginDocument.defaultDocumentName;
                        }

                        if (!String.IsNullOrWhiteSpace(pluginDocument.parentUid))
                        {
                            pluginDocument.Section = sectionForm.Value;

                            if (parentForm.pluginConfig.section != pluginDocument.Section ||
                                parentForm.pluginConfig.sectionGuid != pluginDocument.parentUid)
                            {
                                parentForm.pluginConfig.section = pluginDocument.Section;
                                parentForm.pluginConfig.sectionGuid = pluginDocument.parentUid;
                                parentForm.pluginConfig.Save("");
                            }

                            parentForm.evalPublication(true);
                        }
                        else if (!String.IsNullOrWhiteSpace(pluginDocument.ProductID))
                        {
                            // Without a parent uid but with a product id, the value is split at
                            // its last backslash. "A\B\Doc" gives Section "A\B" and name "Doc".
                            // With no backslash, i is -1, so Section becomes "" and the whole
                            // value becomes the name.
                            pluginDocument.Section = sectionForm.Value;
                            int i = sectionForm.Value.LastIndexOf('\\');
                            if (i >= 0)
                            {
                                pluginDocument.Section = sectionForm.Value.Substring(0, i);
                            }
                            else
                            {
                                pluginDocument.Section = "";
                            }
                            if (pluginDocument.Props.ContainsKey("Имя документа в Pilot-ICE"))
                            {
                                pluginDocument.Props["Имя документа в Pilot-ICE"].Value = sectionForm.Value.Substring(i+1);
                            }
                        }
                    }
                }
            }

            return value;
        }

    }

    /// <summary>
    /// The custom converter makes each Props entry appear as an extra grid row after the declared
    /// properties.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PluginDocument.CustomObjectConverter))]
    public class PluginDocument : PluginObject
    {
        public const string PluginType = "Документ";

        public override string Type
        {
            get { return PluginType; }
        }

        private const string c_NameSection = "Карточка документа";

        /// <summary>
        /// Property keys and display names shared with other code. NO_PAGE (-1) marks a document
        /// with no sheet number.
        /// </summary>
        public static class Attributes
        {
            public const string Name = "Наименование документа";
            public const string Code = "Обозначение документа";
            public const string Page = "Номер листа";
            public const string Sequence = "Последовательность документа";
            public const int NO_PAGE = -1;
            public const string Thickness = "Вес линий в %";
        }

        private class CustomObjectConverter : ExpandableObjectConverter
        {
            /// <summary>
            /// Returns the base descriptors followed by one CustomPropertyDescriptor per Props
            /// entry, in the dictionary's enumeration order.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                PropertyDescriptorCollection prop = base.GetProperties(context, value, attributes);

                var pluginDocument = value as PluginDocument;

                PropertyDescriptor[] property = new PropertyDescriptor[prop.Count + pluginDocument.Props.Count];

                prop.CopyTo(property, 0);
                var i = prop.Count;

                foreach (var propertyItem in pluginDocument.Props)
                {
                    property[i++] = new CustomPropertyDescriptor(typeof(PluginDocument), propertyItem.Value);
                }

                return new PropertyDescriptorCollection(property);
            }
        }

        /// <summary>
        /// The name SectionEditor puts back into the document-name property after a section is
        /// chosen for a document with a parent uid.
        /// </summary>
        public string defaultDocumentName;

        [Category(c_NameSection), 
         Browsable(false),
         Description(Attributes.Name), 
         DisplayName(Attributes.Name)]
        public string Name
        {
            get;
            set;
        }

        [Category(c_NameSection), 
         Browsable(false), 
         Description(Attributes.Code), 
         DisplayName(Attributes.Code)]
        public string Code
        {
            get;
            set;
        }
        /// <summary>
        /// Reads the code from Props, not from the Code property. It returns an empty string when
        /// the entry is missing or its value is null, because the exception is swallowed.
        /// </summary>
        public string GetDocumentName()
        {
            string docName = string.Empty;
            try
            {
                docName = Props[Attributes.Code].Value.ToString();
            }
            catch { }

            return docName;
        }

        /// <summary>
        /// Переопределился раздел в первичной генерации
        /// Нельзя дать второй уровень вложенности при определении раздела
        /// </summary>
        public string SectionAuto;

        /// <summary>
        /// Marked read-only, so the grid allows a change only through the modal SectionEditor, not
        /// by typing.
        /// </summary>
        [ReadOnly(true),
        Category(c_NameSection),
        Description("Раздел для размещения документа при публикации"),
        Editor(typeof(SectionEditor), typeof(UITypeEditor)),
        DisplayName("Раздел")]
        public string Section
        {
            get;
            set;
        }

        [ReadOnly(false),
        Browsable(false),
        Category(c_NameSection),
        Description("Номер листа документа"), 
        DisplayName("Лист")]
        public int Page
        {
            get;
            set;
        }

        /// <summary>
        /// Limited to 1..9999. The converter clamps typed text and the editor offers a spinner with
        /// the same limits.
        /// </summary>
        [TypeConverter(typeof(NumericUpDownTypeConverter))]
        [Category(c_NameSection), Browsable(false), Description("Номер последовательности документа"), DisplayName(PluginDocument.Attributes.Sequence)]
        [MinMax(1,9999,1)]
        [Editor(typeof(NumericUpDownTypeEditor), typeof(UITypeEditor))]
        public int Sequence
        {
            get;
            set;
        }

        /// <summary>
        /// Limited to 0..300 percent, where 0 means unused. The constructor's default is 100.
        /// </summary>
        [MinMax(0, 300, 1)]
        [TypeConverter(typeof(NumericUpDownTypeConverter))]
        [Category("Настройки печати"), Browsable(true), Description("Толщина линий для печати в процентах(0-300). 0 - пареметр не используется.")]
        [Editor(typeof(NumericUpDownTypeEditor), typeof(UITypeEditor))]
        [DisplayName("Вес линий в %")]
        public int Thickness { get; set; }


        [Browsable(false)]
        public string FilePath { get; set; }

        /// <summary>
        /// Page starts at 0 here, while Plugin2DocumentTreeNode sets NO_PAGE.
        /// </summary>
        public PluginDocument()
        {
            Name = "";
            Section = "";
            Code = "";
            Page = 0;
            Sequence = 1;
            Thickness = 100;
        }

        /// <summary>
        /// Copies only the listed members, then adds a separate CustomProperty copy of each source
        /// Props entry into this object's own empty Props.
        /// </summary>
        public PluginDocument(PluginDocument _pluginDocument)
        {
            ProductID = _pluginDocument.ProductID;
            parentUid = _pluginDocument.parentUid;
            Name = _pluginDocument.Name;
            Section = _pluginDocument.Section;
            Code = _pluginDocument.Code;
            Page = _pluginDocument.Page;
            Sequence = _pluginDocument.Sequence;
            FilePath = _pluginDocument.FilePath;
            Thickness = _pluginDocument.Thickness;

            _pluginDocument.GetProperties(Props);
        }

        [Browsable(false)]
        public Dictionary<string, CustomProperty> Props = new Dictionary<string, CustomProperty>();

        /// <summary>
        /// Copies each entry through the CustomProperty copy constructor into a new dictionary or
        /// into the one supplied. Dictionary.Add throws if the supplied dictionary already has one
        /// of the keys.
        /// </summary>
        public Dictionary<string, CustomProperty> GetProperties(
            Dictionary<string, CustomProperty> _fillValue = null)
        {
            if (_fillValue == null)
            {
                _fillValue = new Dictionary<string, CustomProperty>();
            }

            foreach (var prop in Props)
            {
                _fillValue.Add(prop.Key, new CustomProperty(prop.Value));
            }

            return _fillValue;
        }
    }
}
