/*
 * A base user control that translates its own captions and keeps control values in the plug-in's
 * settings. The plug-in constructor copies bundled .lang files into the data folder, loads the
 * saved language, restores each named control's value and then applies translated captions.
 * Removing a child control later writes the values back. Captions come from the shared
 * TranslatorSession.Language dictionary, keyed by "FormName.ControlName", or by
 * "ControlName.index" for combo and list items. When no language file exists, the control builds
 * an English one by creating every direct subclass and collecting its captions.
 */
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MitaRex.GUI
{
    public class S3dFrmLanguage : NorvirenUserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when a derived setter
        /// calls this without arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName =null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Display name of the chosen language, matched against Translator.LangName and saved under
        /// the settings key built from "CurrentLanguage".
        /// </summary>
        public string CurrentLanguage { get; set; }

        /// <summary>
        /// Builds a language file from the captions of every form in the assembly, and then writes
        /// the whole shared dictionary to Filename.
        /// </summary>
        private void CreateXmlForLanguage(string Filename)
        {
            var types = TranslatorSession.CurrentAssembly.GetExportedTypes();

            foreach (var type in types)
            {
                // Only direct subclasses match, so a form that derives from another subclass is
                // not harvested.
                if (type.BaseType == typeof(S3dFrmLanguage))
                {
                    // Each form is created through its parameterless constructor and passed as its
                    // own root, so captions from its whole named control tree land in
                    // TranslatorSession.Language. It is disposed straight after.
                    S3dFrmLanguage translatorForm = Activator.CreateInstance(type) as S3dFrmLanguage;
                    translatorForm.SetCaptionControlValue(translatorForm);
                    translatorForm.Dispose();
                }
            }

            // A fresh Translator defaults to EN/English, so the file written here always declares
            // English. It holds every string collected so far, including ones added earlier with
            // AddString.
            Translator translator = new Translator();
            translator.Serialize(Filename);
        }

        /// <summary>
        /// Starts as an empty array rather than null, so OnCreateControl's Length &lt; 1 test
        /// treats a form whose plug-in constructor never loaded anything as having no translations.
        /// </summary>
        Translator[] Translations = new Translator[0];

        /// <summary>
        /// The base part of this constructor does no loading and no settings work. It is the
        /// constructor Activator uses when harvesting captions.
        /// </summary>
        public S3dFrmLanguage() { }


        /// <summary>
        /// The order of steps matters: the list hook runs first, then the plug-in is recorded, then
        /// files are copied, and saved values are restored before translated captions are applied.
        /// </summary>
        public S3dFrmLanguage(PlugIn instance):this()
        {
            try
            {
                // Runs first so a subclass can assign TranslationsList before the code below tests
                // it for null.
                SetComboBoxList();

                // _DATA_PATH, GetFileName, GetValue and SetValue all read the plug-in from here,
                // so it has to be set before they are used.
                TranslatorSession.CurrentPlugin = instance;

                // Registers the default text of the restart notice shown by
                // CmbLanguage_SelectedIndexChanged.
                TranslatorSession.AddString("plugin_restart", "Restart the Plugin to apply the new language.");

                // copy language files to appdata plugin directory
                try
                {
                    string[] translationFiles = System.IO.Directory.GetFiles(TranslatorSession.CurrentAssemblyLocation, "*.lang");
                    if (translationFiles != null)
                    {
                        foreach (string translationFile in translationFiles)
                        {
                            string name = System.IO.Path.GetFileName(translationFile);
                            string appdataFile = System.IO.Path.Combine(TranslatorSession._DATA_PATH, name);
                            // A bundled file is copied when it is newer than the data-folder copy.
                            // A missing target reports the earliest file time, so a file that is
                            // not yet in the data folder is copied. Copy failures are swallowed so
                            // the form still opens.
                            if (System.IO.File.GetLastWriteTime(translationFile) > System.IO.File.GetLastWriteTime(appdataFile))
                            {
                                System.IO.File.Delete(appdataFile);
                                System.IO.File.Copy(translationFile, appdataFile, true);
                            }
                        }
                    }
                }
                catch { }

                if (!DesignMode)
                {
                    Translations = TranslatorSession.GetTranslations();

                    if (TranslationsList != null)
                    {
                        //Get list languages
                        if (Translations.Length > 0)
                        {
                            foreach (var translate in Translations)
                                TranslationsList.Items.Add(translate);

                            // Right after the list is filled nothing is selected, so the default
                            // becomes English. A saved language can still replace it in
                            // _GetControlValue below.
                            if (TranslationsList.SelectedIndex == -1 && TranslationsList.Items.Count > 0)
                                CurrentLanguage = "English";


                            if (!String.IsNullOrEmpty(CurrentLanguage))
                                TranslationsList.Text = CurrentLanguage;
                        }

                        if (Translations.Length > 0)
                        {
                            // Saved values are restored first. A saved language selects a
                            // translation and initialises it, which fills
                            // TranslatorSession.Language before captions are applied two steps
                            // later. The language combo's own saved text is restored in the same
                            // pass.
                            _GetControlValue(this);

                            // Takes the combo's text as the final language, so the combo's display
                            // and CurrentLanguage agree.
                            CurrentLanguage = TranslationsList.Text;


                            _GetControlCaption(this);
                        }

                        // Subscribed only after the combo is filled and its text is set, so the
                        // setup itself does not pop the restart notice.
                        TranslationsList.SelectedIndexChanged += CmbLanguage_SelectedIndexChanged;
                    }
                }
            }
            catch { }
            AfterConstruction();
        }

        /// <summary>
        /// Returns null for a key that is not in the shared dictionary.
        /// </summary>
        protected string GetTranslation(string key)
        {
            return TranslatorSession.GetTranslation(key);
        }

        /// <summary>
        /// Only records the new name in CurrentLanguage and shows the translated restart notice. No
        /// captions are changed here.
        /// </summary>
        private void CmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                Translator data = comboBox.SelectedItem as Translator;

                CurrentLanguage = data.LangName;

                MessageBox.Show(GetTranslation("plugin_restart"));
            }
        }
        /// <summary>
        /// Combo that lists Translator objects. It stays null unless a subclass sets it, and while
        /// it is null all language-list handling is skipped.
        /// </summary>
        protected ComboBox TranslationsList { get; set; }

        /// <summary>
        /// Hook for subclasses to assign TranslationsList. It is called before any language
        /// loading.
        /// </summary>
        protected virtual void SetComboBoxList()
        {
            
        }

        /// <summary>
        /// When the control is created and no translations were found, this generates the English
        /// file and fills the language list from it.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (!DesignMode)
            {
                try
                {
                    // Runs only when the Translations array is empty. It writes an English file
                    // from all forms' captions and then reloads.
                    if (Translations != null && Translations.Length < 1)
                    {
                        // For example, a plug-in named Sieve gets "<data folder>\Sieve-EN.lang".
                        CreateXmlForLanguage(System.IO.Path.Combine(TranslatorSession._DATA_PATH, TranslatorSession.GetFileName("EN")));
                        Translations = TranslatorSession.GetTranslations();
                        if (Translations.Length > 0 && TranslationsList != null)
                        {
                            // Unsubscribed while the list is rebuilt, so clearing and refilling it
                            // do not raise the restart notice.
                            TranslationsList.SelectedIndexChanged -= CmbLanguage_SelectedIndexChanged;

                            //Get list languages
                            TranslationsList.Items.Clear();

                            foreach (var translate in Translations)
                                TranslationsList.Items.Add(translate);

                            if (TranslationsList.SelectedIndex == -1 && TranslationsList.Items.Count > 0)
                                CurrentLanguage = "English";

                            if (!String.IsNullOrEmpty(CurrentLanguage))
                                TranslationsList.Text = CurrentLanguage;


                            TranslationsList.SelectedIndexChanged += CmbLanguage_SelectedIndexChanged;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// WinForms calls this when a child is removed from this control. It saves the removed
        /// child's tree and then the whole form, including CurrentLanguage, into the plug-in
        /// settings.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            _SetControlValue(e.Control);
            _SetControlValue(this);
            base.OnControlRemoved(e);
        }

        
        /// <summary>
        /// Applies translated captions to a control and its named descendants. TextBox and
        /// NumericUpDown are skipped along with their children, so user-entered content is never
        /// overwritten.
        /// </summary>
        private void _GetControlCaption(Control Control)
        {
            if (Control is TextBox || Control is NumericUpDown)
                return;

            // The language combo is excluded, because it holds Translator objects rather than
            // caption strings.
            if (Control is ComboBox && Control != TranslationsList)
            {
                List<string> Captions = new List<string>();
                int ItemIndex = 0;
                string Caption = String.Empty;
                // Keeps the selection text, taken from settings when stored and otherwise from the
                // control, because replacing the items resets it.
                string Restored = GetValue<string>(Control.Name, out string Saved) ? Saved : Control.Text;

                // Reads consecutive keys Name.0, Name.1 and so on, and stops at the first missing
                // or empty entry. With Name.0 and Name.1 present and Name.2 absent, the result is
                // two items, and a gap ends the list early.
                do
                {
                    Caption = GetCaption(String.Format("{0}.{1}", Control.Name, ItemIndex++));
                    if (!String.IsNullOrEmpty(Caption))
                        Captions.Add(Caption);
                }
                while (!String.IsNullOrEmpty(Caption));
                // Items are replaced only when at least one caption exists, so an untranslated
                // list keeps its designer items.
                if (Captions.Count > 0)
                {
                    (Control as ComboBox).Items.Clear();
                    (Control as ComboBox).Items.AddRange(Captions.ToArray());
                    Control.Text = Restored;
                }
            }
            else if(Control is ListBox)
            {
                List<string> Captions = new List<string>();
                int ItemIndex = 0;
                string Caption = String.Empty;

                do
                {
                    Caption = GetCaption(String.Format("{0}.{1}", Control.Name, ItemIndex++));
                    if (!String.IsNullOrEmpty(Caption))
                        Captions.Add(Caption);
                }
                while (!String.IsNullOrEmpty(Caption));
                if (Captions.Count > 0)
                {
                    (Control as ListBox).Items.Clear();
                    (Control as ListBox).Items.AddRange(Captions.ToArray());
                }
            }
            else
            {
                // Other controls use FormName.ControlName. Only a missing key leaves the text
                // unchanged; an empty value blanks it.
                string Caption = GetCaption(String.Format("{0}.{1}", this.Name, Control.Name));
                if (Caption != null)
                    Control.Text = Caption;
            }
            // Recurses into named children for every kind of control, combo and list boxes
            // included. Unnamed children and their subtrees are skipped.
            foreach (Control _control in Control.Controls)
            {
                if (!String.IsNullOrEmpty(_control.Name))
                    _GetControlCaption(_control);
            }
        }

        
        /// <summary>
        /// Returns null instead of throwing when the key is absent.
        /// </summary>
        private string GetCaption(string FieldName)
        {
            if (TranslatorSession.Language.ContainsKey(FieldName))
                return TranslatorSession.Language[FieldName];

            return null;
        }

        /// <summary>
        /// Registers a harvested caption unless it is blank or parses as a number, so texts such as
        /// "12" or "0.5" stay out of the language file. Any error is swallowed.
        /// </summary>
        private void SetCaptionValue(string FieldName, string Value)
        {
            try
            {
                string value = Convert.ChangeType(Value, typeof(String), new CultureInfo("en-US")) as string;

                if (string.IsNullOrWhiteSpace(value))
                    return;

                double number;

                // double.TryParse uses the current culture, so what counts as a number depends on
                // it.
                if (double.TryParse(value, out number))
                    return;

                TranslatorSession.AddString(FieldName, value);

            }
            catch { }
        }

        
        /// <summary>
        /// Counterpart of _GetControlCaption used when harvesting: item texts go under
        /// ControlName.index and other controls under FormName.ControlName. Unlike the reader, it
        /// descends only into children of controls that are neither combo nor list boxes.
        /// </summary>
        private void SetCaptionControlValue(Control Control)
        {
            if (Control is TextBox || Control is NumericUpDown)
                return;
            if (Control is ComboBox)
            {
                int DataIndex = 0;
                foreach (string _Value in (Control as ComboBox).Items)
                    SetCaptionValue(String.Format("{0}.{1}", Control.Name, DataIndex++), _Value);
            }
            else if (Control is ListBox)
            {
                int DataIndex = 0;
                foreach (string _Value in (Control as ListBox).Items)
                    SetCaptionValue(String.Format("{0}.{1}", Control.Name, DataIndex++), _Value);
            }
            else
            {
                SetCaptionValue(String.Format("{0}.{1}", this.Name, Control.Name), Control.Text);

                foreach (Control _child_control in Control.Controls)
                {
                    if (!String.IsNullOrEmpty(_child_control.Name))
                        SetCaptionControlValue(_child_control);
                }
            }
        }

        /// <summary>
        /// Restores saved values into a control and its named descendants, using the same keys that
        /// _SetControlValue writes.
        /// </summary>
        private void _GetControlValue(Control Control)
        {
            if (Control is S3dFrmLanguage)
            {
                string currentLanguage;
                // A saved language overrides the default set earlier. If it names a loaded
                // translation, that translation becomes current and Init rebuilds the shared
                // dictionary; if nothing matches, the previous dictionary stays.
                if (GetValue<string>(nameof(CurrentLanguage), out currentLanguage))
                    CurrentLanguage = currentLanguage;

                if (!String.IsNullOrEmpty(CurrentLanguage))
                {
                    // Reads the files again instead of using the Translations field.
                    foreach (var translation in TranslatorSession.GetTranslations())
                    {
                        if (translation.LangName == CurrentLanguage)
                        {
                            TranslatorSession.CurrentTranslation = translation;
                            translation.Init();
                            break;
                        }
                    }
                }
            }

            // Combo and text boxes are restored as strings by control name. This includes the
            // language combo, which gets its saved text back.
            if (Control is ComboBox)
            {
                ComboBox combo = Control as ComboBox;
                string value;
                if (GetValue<string>(combo.Name, out value))
                {
                    combo.Text = value;
                }
            }

            if (Control is TextBox)
            {
                TextBox textbox = Control as TextBox;
                string value;
                if (GetValue<string>(textbox.Name, out value))
                    textbox.Text = value;
            }

            // CheckBox and RadioButton are stored as booleans and NumericUpDown as a decimal. A
            // key that is missing or fails to convert leaves the control unchanged.
            if (Control is CheckBox)
            {
                CheckBox checkbox = Control as CheckBox;
                bool value;
                if (GetValue<bool>(checkbox.Name, out value))
                    checkbox.Checked = value;
            }

            if (Control is RadioButton)
            {
                RadioButton radiobutton = Control as RadioButton;
                bool value;
                if (GetValue<bool>(radiobutton.Name, out value))
                    radiobutton.Checked = value;
            }

            if (Control is NumericUpDown)
            {
                NumericUpDown numericupdown = Control as NumericUpDown;
                decimal value;
                if (GetValue<decimal>(numericupdown.Name, out value))
                    numericupdown.Value = value;
            }
            
            foreach (Control _control in Control.Controls)
            {
                if (!String.IsNullOrEmpty(_control.Name))
                    _GetControlValue(_control);
            }
        }

        
        /// <summary>
        /// Writes the same keys and types that _GetControlValue reads, so each value round-trips.
        /// For example, a checked CheckBox named chkFill on a form named frmSieve is stored as
        /// frmSieve_chkFill = "True".
        /// </summary>
        private void _SetControlValue(Control Control)
        {
            if(Control is S3dFrmLanguage)
            {
                SetValue<string>(nameof(CurrentLanguage), CurrentLanguage);
            }

            if (Control is ComboBox)
            {
                ComboBox combo = Control as ComboBox;
                SetValue<string>(combo.Name, combo.Text);
            }

            if (Control is TextBox)
            {
                TextBox textbox = Control as TextBox;
                SetValue<string>(textbox.Name, textbox.Text);
            }

            if (Control is CheckBox)
            {
                CheckBox checkbox = Control as CheckBox;
                SetValue<bool>(checkbox.Name, checkbox.Checked);
            }

            if (Control is RadioButton)
            {
                RadioButton radiobutton = Control as RadioButton;
                SetValue<bool>(radiobutton.Name, radiobutton.Checked);
            }

            if (Control is NumericUpDown)
            {
                NumericUpDown numericupdown = Control as NumericUpDown;
                SetValue<decimal>(numericupdown.Name, numericupdown.Value);
            }

            foreach (Control _control in Control.Controls)
            {
                if (!String.IsNullOrEmpty(_control.Name))
                    _SetControlValue(_control);
            }
        }

        
        /// <summary>
        /// Looks up FormName_FieldName in the plug-in settings and returns false, with Value left
        /// at its default, when the key is missing or anything fails.
        /// </summary>
        private bool GetValue<T>(string FieldName, out T Value)
        {
            Type TypeFormat = typeof(T);
            Value = default;
            try
            {
                string _fieldName = String.Format("{0}_{1}", this.Name, FieldName);
                string _value;

                if (TranslatorSession.CurrentPlugin.Settings.TryGetString(_fieldName, out _value))
                {
                    // Converts with en-US rules, so a stored "2.5" reads as 2.5 whatever the
                    // user's culture is.
                    Value = (T)Convert.ChangeType(_value, TypeFormat, new CultureInfo("en-US"));
                    return true;
                }
            }
            catch { return false; }
            return false;
        }

        
        /// <summary>
        /// Failures, including a null CurrentPlugin, are ignored and nothing is written.
        /// </summary>
        private void SetValue<T>(string FieldName, T Value)
        {
            try
            {
                // Formats with en-US rules to match GetValue: a decimal 2.5 becomes "2.5" and a
                // bool becomes "True".
                string _value = Convert.ChangeType(Value, typeof(String), new CultureInfo("en-US")) as string;
                string _fieldName = String.Format("{0}_{1}", this.Name, FieldName);
                TranslatorSession.CurrentPlugin.Settings.SetString(_fieldName, _value);
            }
            catch { }
        }
    }
}
