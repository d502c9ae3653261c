/*
 * Defines the row types bound to the IEC 60870 mapping grid. The base row exposes the activity
 * flag, address and group of its CardDataElementIec, falling back to 0 and 1 for reads when no
 * element is set. It reports every check toggle through CheckedChanged before raising its own
 * property notice. The TU base row adds a TInput and commands that switch the activity flag on and
 * off.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.Command;
using Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR.Model.ElritorDIN_Models {
    public class MemoryMaps60870TUBase : MemoryMaps60870Input {
        public override string GetName() {
            CardDataElementEnum type = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            // The text is the element type's description, then the input number, then a trailing "
            // - "; for Number 3 it ends in ":3 - ".
            return string.Format("{0}:{1} - ", type.GetDescription(), TUInput.Number);
        }

        public TInput TUInput { get; set; }

        public MemoryMaps60870TUBase(CardDataElementIec cardDataElement, TInput tInput) {
            CardDataElement = cardDataElement;
            // The base class leaves both commands null, and this constructor assigns them.
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            TUInput = tInput;
            NotifyPropertyChanged(null);
        }
    }

    public class MemoryMaps60870Input : Notifier {
        bool isChecked;
        /// <summary>
        /// Invoked on every IsChecked set, even when the value does not change; the parent server
        /// hooks UpdateIsCheckedParent here.
        /// </summary>
        public Action CheckedChanged;

        public bool IsChecked {
            get { return isChecked; }
            set {
                isChecked = value;
                CheckedChanged?.Invoke();
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }

        public virtual bool IsEnabledS1 {
            // Active means ActivityIndicator equals 1; the getter gives false when no element is
            // set, but the setter needs an element.
            get => CardDataElement?.ActivityIndicator == 1;
            set { CardDataElement.ActivityIndicator = (byte)(value ? 1 : 0); NotifyPropertyChanged(nameof(IsEnabledS1)); }
        }

        public virtual uint AddressServer {
            get {
                if (CardDataElement == null) {
                    return 0;
                }

                return CardDataElement.ElementAddress;
            }
            set {
                CardDataElement.ElementAddress = value;
                NotifyPropertyChanged(nameof(AddressServer));
            }
        }

        public virtual byte GroupServer {
            get {
                if (CardDataElement == null) {
                    return 1;
                }
                return CardDataElement.GroupIdentifier;
            }
            set {
                CardDataElement.GroupIdentifier = value;
                NotifyPropertyChanged(nameof(GroupServer));
            }
        }

        /// <summary>
        /// Builds a new list on every read: C_SC_NA (253) always, plus C_DC_NA (254) when the
        /// device model is in debug mode.
        /// </summary>
        public BindingList<TypeAndValue> ListTypeTU {
            get {
                BindingList<TypeAndValue> typesVisible = new BindingList<TypeAndValue>() {
                    new TypeAndValue () {
                        DisplayName = "C_SC_NA",
                        Value = 253 }};

                if (DeviceModel.GetInstans().IsDebug) {
                    typesVisible.Add(new TypeAndValue() {
                        DisplayName = "C_DC_NA",
                        Value = 254,
                    });
                }
                return typesVisible;
            }
        }

        public virtual void GetIDs()
        {
            // пусто, в подклассах свои айдишники
        }

        public Visibility IsComboVisible {
            get {
                // The selector is shown for every element type except TU, and reading this needs a
                // CardDataElement.
                if(CardDataElement.ElementTypeIdentifier != (byte)CardDataElementEnum.TU) { return Visibility.Visible; }
                return Visibility.Collapsed;
            }
        }

        //Кнопка: 
        public ICommand ActivateS1Command { get; set; }

        public void OnActivateS1CommandExecuted(object p) {
            IsEnabledS1 = true;
        }

        public ICommand DeactivateS1Command { get; set; }

        public void OnDeactivateS1CommandExecuted(object p) {
            IsEnabledS1 = false;
        }
        /// <summary>
        /// Base rows have an empty name; Name reads through this override on every access.
        /// </summary>
        public virtual string GetName() {
            return "";
        }

        public string Name {
            get {
                return GetName();
            }
        }

        public CardDataElementIec CardDataElement { get; set; }

    }
}
