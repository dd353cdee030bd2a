using System.ComponentModel;
using PelnoVex.Shared.Enums;

namespace PelnoVex.Manager.ViewModels
{
    /// <summary>
    /// One template field that the operator fills on a module screen. Applying a data-source
    /// mapping writes FieldValue, so the bound text box is told of the change.
    /// </summary>
    public class DynamicFieldViewModel : INotifyPropertyChanged
    {
        private string fieldValue;

        public DynamicFieldViewModel(string name) : this(name, null)
        {
        }

        public DynamicFieldViewModel(string name, int? fieldTypeId)
        {
            Name = name;
            FieldTypeId = fieldTypeId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public int? FieldTypeId { get; }

        public bool IsImage => FieldTypeId == (int)FieldType.Image;

        public string FieldValue
        {
            get => fieldValue;
            set
            {
                fieldValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FieldValue)));
            }
        }
    }
}
