/*
 * Edits a property whose value is a name–number pair picked from a database file. The control
 * binds to itself, and every read or write of the value goes through the linked property, treated
 * as a CSelectDBPropery, so the control stores no value of its own. A number typed and confirmed
 * with Enter, or by leaving the field, is stored with an empty name. The Browse button stores the
 * full pair chosen in DBDialogWindow. Writing Value raises a change for ValueProperty, so the
 * bound text field shows the stored number.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Controls.Dialogs;
using telrara.Objects;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telrara.Controls
{
    /// <summary>
    /// Логика взаимодействия для DBPropertyEditor.xaml
    /// </summary>
    public partial class DBPropertyEditor : UserControl, Controls.PropertyEditors.IPropertyEditor, INotifyPropertyChanged
    {
        IProperty _linkedProperty = null;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        public DBPropertyEditor()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, such as
            // PropertyName, ValueProperty and IsPropertyEnabled.
            this.DataContext = this;
        }



        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox txtBox = sender as TextBox;
                if (txtBox != null)
                {
                    double res = 0;
                    // Text that does not parse is ignored and the stored value stays. For example,
                    // "2.5" then Enter stores ("", 2.5) and drops any name picked earlier.
                    if (CCommonFunctions.TryStrToDouble(txtBox.Text, out res))
                    {
                        Value = new KeyValuePair<string, double>("",res);
                    }
                }
            }
        }

        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            double res = 0;
            if (CCommonFunctions.TryStrToDouble(txtValue.Text, out res))
            {
                // Only a changed number is written. After a browse selection such as ("A", 3),
                // leaving the field with text that still parses to 3 keeps the name "A".
                if (Value.Value != res)
                {
                    Value = new KeyValuePair<string, double>("", res);
                }
            }
        }

       

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            DBDialogWindow dlg = new DBDialogWindow();
            CSelectDBPropery prop = _linkedProperty as CSelectDBPropery;
            if (prop != null)
            {
                // The dialog window reads DBFilePath in its Loaded handler, so it has to be set
                // before ShowDialog.
                dlg.DBFilePath = prop.DBFilePath;
            }
            // Only a true dialog result replaces the value, and then with the pair held in the
            // DBDialog's Result.
            if (dlg.ShowDialog() == true)
            {
                Value = dlg.getDBDialog().Result;
            }        

        }
     
        #region IPropertyEditor members
        public IProperty LinkedProperty
        {
            get { return _linkedProperty; }
            // Setting the link raises PropertyChanged, so bound fields reread
            // PropertyName, ValueProperty and IsPropertyEnabled here.
            set
            {
                _linkedProperty = value;
                OnPropertyChanged("PropertyName");
                OnPropertyChanged("ValueProperty");
                OnPropertyChanged("IsPropertyEnabled");
            }
        }

        public string PropertyName
        {
            get
            {
                if (_linkedProperty == null)
                    return string.Empty;
                return _linkedProperty.DisplayName;
            }
        }

        public double ValueProperty { get {return Value.Value; } 
            set
            {
                Value = new KeyValuePair<string, double>("",value);
            }
        }

        public KeyValuePair<string, double> Value
        {
            get
            {
                // Unlinked, reads give an empty pair: a null name and 0.
                if (_linkedProperty == null)
                    return new KeyValuePair<string, double>();
                return (_linkedProperty as CSelectDBPropery).getValue();
            }

            set
            {
                // Without a linked property, a write is dropped and no change is raised.
                if (_linkedProperty != null)
                {
                    (_linkedProperty as CSelectDBPropery).setValue(value);
                    OnPropertyChanged("ValueProperty");
                }
            }
        }

        public bool IsPropertyEnabled
        {
            get
            {
                if (_linkedProperty == null)
                    return false;
                return !_linkedProperty.IsReadOnly;
            }
        }

        public double WidthEditField
        {
            get
            {
                // -1 is returned when no property is linked.
                if (_linkedProperty == null)
                    return -1;
                return _linkedProperty.WidthEditField;
            }
        }
        #endregion

    }
}
