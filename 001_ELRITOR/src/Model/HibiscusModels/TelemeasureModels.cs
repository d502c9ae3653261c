/*
 * Models for a configuration screen that describes telemeasure register blocks, telecontrol
 * commands and scan results; each class raises change notifications through Notifier. TeleMeasure
 * keeps a start address, a data type and a list of ListTeleMeasure entries. Entry addresses are
 * spaced CountBytes apart, so changing Address or SelectedTypeData re-lays them out. Setting Count
 * grows or shrinks the list from its end. TeleOperation and TeleOperationModbus hold selections
 * next to option arrays that are offered but not enforced, and ResultOfScanWindow holds one
 * scanned address with its float value, name and checked flag.
 */
using System.Collections.ObjectModel;

namespace ELRITOR.Model.HibiscusModels;
public class TeleMeasure : Notifier
{
    /// <summary>
    /// The default is the first entry of typeDataList, so a new TeleMeasure starts with one
    /// register per value.
    /// </summary>
    private string selectedTypeData = "16 бит беззнаковый";
    /// <summary>
    /// These strings must match the literals in the CountBytes switch exactly, because a mismatch
    /// silently falls through to the two-register default.
    /// </summary>
    private readonly static string[] typeDataList = { "16 бит беззнаковый", "16 бит знаковый", "32 бит беззнаковый", "32 бит знаковый", "Float", "Double" };
    private readonly static string[] commandList = { "01 - Read Coil Status", "02 - Read Input Status", "03 - Read Holding Registers", "04 - Read Input Registers" };
    private readonly static string[] bytesList = { "-","1-2", "2-1", "1-2-3-4", "2-1-4-3", "4-3-2-1", "3-4-1-2" };
    private ObservableCollection<ListTeleMeasure> listTeleMeasures;
    private int address;
    private string selectedCommand;
    private string selectedByte;

    public static string[] TypeDataList => typeDataList;
    public static string[] CommandList => commandList;
    public static string[] BytesList => bytesList;
    public string SelectedTypeData
    {
        get => selectedTypeData;
        set
        {
            selectedTypeData = value;
            // This re-spaces the entries because CountBytes depends on the type. For example, at
            // address 100 with three entries, switching to "Double" moves them from 100, 101, 102
            // to 100, 104, 108.
            UpdateAddresses();
            NotifyPropertyChanged(nameof(SelectedTypeData));
        }
    }
    public string SelectedCommand
    {
        get => selectedCommand;
        set
        {
            selectedCommand = value;
            NotifyPropertyChanged(nameof(SelectedCommand));
        }
    }
    public string SelectedByte
    {
        get => selectedByte;
        set
        {
            selectedByte = value;
            NotifyPropertyChanged(nameof(SelectedByte));
        }
    }

    public ObservableCollection<ListTeleMeasure> ListTeleMeasures
    {
        get => listTeleMeasures;
        set
        {
            listTeleMeasures = value;
            // The change notification carries this property's name.
            NotifyPropertyChanged(nameof(ListTeleMeasures));
        }
    }
    /// <summary>
    /// SetAddress runs while the list is still null, so UpdateAddresses returns early. The three
    /// initial entries are then given consecutive addresses, which matches the one-register spacing
    /// of the default type.
    /// </summary>
    public TeleMeasure(int address)
    {
        SetAddress(address);
        ListTeleMeasures = new ObservableCollection<ListTeleMeasure>
        {
            new ListTeleMeasure(address, "Вход " + address.ToString()),
            new ListTeleMeasure(address + 1, "Вход " + (address + 1).ToString()),
            new ListTeleMeasure(address + 2, "Вход " + (address + 2).ToString()),
        };
    }
    public int Address
    {
        get => address;
        set
        {
            address = value;
            UpdateAddresses();
            NotifyPropertyChanged(nameof(Address));
        }
    }
    /// <summary>
    /// Rewrites every entry's address as Address plus its index times CountBytes, discarding any
    /// address set on an entry individually. For example, Address 10 with "Float" gives 10, 12, 14.
    /// The null check covers the call made from the constructor before the list exists.
    /// </summary>
    private void UpdateAddresses()
    {
        if (ListTeleMeasures == null)
            return;

        for (int i = 0; i < ListTeleMeasures.Count; i++)
        {
            ListTeleMeasures[i].Adress = this.Address + i * this.CountBytes;
        }
    }
    /// <summary>
    /// Does the same work as the Address setter but writes the field directly. The constructor uses
    /// it before the list is built.
    /// </summary>
    private void SetAddress(int address)
    {
        this.address = address;
        UpdateAddresses();
        NotifyPropertyChanged(nameof(Address));
    }
    /// <summary>
    /// Number of registers per value: 1 for the two 16-bit types, 4 for "Double", and 2 for
    /// everything else. That default covers "Float", both 32-bit types and any unrecognised or null
    /// selection.
    /// </summary>
    public int CountBytes
    {
        get =>
            SelectedTypeData switch
            {
                "16 бит беззнаковый" or "16 бит знаковый" => 1,
                "Double" => 4,
                _ => 2,
            };
    }
    public int Count
    {
        get => listTeleMeasures.Count;
        set
        {
            // A count whose registers (count times CountBytes) exceed 125 is rejected with an
            // error dialog and the list keeps its current size; zero or negative values are not
            // checked here, and zero or less empties the list.
            if (value * CountBytes > 125)
            {
                ELRITOR.Dialogs.ErrorModalDialog.ShowErrorMessage("Максимальное количество регистров - 125");
                return;
            }
            // Only reached when the requested size fits the register limit. For example, with
            // "Double" a count of 31 passes (124 registers) but 32 is rejected (128).
            AdjustSignalCount(value);
        }
    }
    /// <summary>
    /// At most one loop does any work. Growing appends entries after the current last one and
    /// shrinking removes from the end, so surviving entries keep their addresses and labels.
    /// </summary>
    private void AdjustSignalCount(int count)
    {
        while (listTeleMeasures.Count < count)
        {
            AddSignal();
        }

        while (listTeleMeasures.Count > count && listTeleMeasures.Count > 0)
        {
            RemoveSignal();
        }
    }

    /// <summary>
    /// Places the new entry CountBytes after the last entry's address, or at Address if the list is
    /// empty; the new entry has an empty label. For example, a last entry at 14 with "Float" gives
    /// 16.
    /// </summary>
    private void AddSignal()
    {
        int lastAdress = listTeleMeasures.Count != 0
        ? ListTeleMeasures[ListTeleMeasures.Count - 1].Adress + CountBytes
        : this.Address;

        ListTeleMeasures.Add
            (new ListTeleMeasure(lastAdress, ""));
    }

    /// <summary>
    /// The caller guarantees the list is not empty before this runs.
    /// </summary>
    private void RemoveSignal()
    {
        ListTeleMeasures.RemoveAt(ListTeleMeasures.Count - 1);
    }
}
/// <summary>
/// One row of a telemeasure block: an address and a label, each notifying on change. TeleMeasure
/// rewrites the address whenever the block is re-laid out.
/// </summary>
public class ListTeleMeasure : Notifier
{
    private int adress;
    private string entry;
    public int Adress
    {
        get { return adress; }
        set { adress = value; NotifyPropertyChanged(nameof(Adress)); }
    }

    public string Entry
    {
        get { return entry; }
        set { entry = value; NotifyPropertyChanged(nameof(Entry)); }
    }

    public ListTeleMeasure(int andress, string entry)
    {
        Adress = andress;
        Entry = entry;
    }
}

/// <summary>
/// A telecontrol command row. The option arrays are public instance fields exposed through
/// read-only properties, and Command and Duration are stored as given without being checked against
/// them.
/// </summary>
public class TeleOperation : Notifier
{
    public string[] commandList = ["45:C_SC_N", "40:C_SC_N"];
    public string[] durationList = ["Не определена", "Короткий импульс", "Длительный импульс"];

    private int adress;
    private string teleOper;
    private string command;
    private string duration;
    public int Adress
    {
        get { return adress; }
        set { adress = value; NotifyPropertyChanged(nameof(Adress)); }
    }

    public string TeleOper
    {
        get { return teleOper; }
        set { teleOper = value; NotifyPropertyChanged(nameof(TeleOper)); }
    }

    public string[] CommandList => commandList;
    public string Command
    {
        get { return command; }
        set { command = value; NotifyPropertyChanged(nameof(Command)); }
    }

    public string[] DurationList => durationList;
    public string Duration
    {
        get { return duration; }
        set { duration = value; NotifyPropertyChanged(nameof(Duration)); }
    }
    public TeleOperation(int adress, string teleOper, string command, string duration)
    {
        Adress = adress;
        TeleOper = teleOper;
        Command = command;
        Duration = duration;
    }
}
/// <summary>
/// A Modbus telecontrol row that also stores the on and off values as strings. Nothing here checks
/// Command against commandList or parses those values.
/// </summary>
public class TeleOperationModbus : Notifier
{
    public string[] commandList = new string[] { "-", "05 - Force Single Coil", "06 - Preset Single Register" };

    private int adress;
    private string teleOper;
    private string command;
    private string duration;
    private string valueReadOn;
    private string valueReadOff;
    public int Adress
    {
        get { return adress; }
        set { adress = value; NotifyPropertyChanged(nameof(Adress)); }
    }

    public string TeleOper
    {
        get { return teleOper; }
        set { teleOper = value; NotifyPropertyChanged(nameof(TeleOper)); }
    }

    public string[] CommandList => commandList;
    public string Command
    {
        get { return command; }
        set { command = value; NotifyPropertyChanged(nameof(Command)); }
    }

    public string Duration
    {
        get { return duration; }
        set { duration = value; NotifyPropertyChanged(nameof(Duration)); }
    }

    public string ValueReadOn
    {
        get { return valueReadOn; }
        set { valueReadOn = value; NotifyPropertyChanged(nameof(ValueReadOn)); }
    }

    public string ValueReadOff
    {
        get { return valueReadOff; }
        set { valueReadOff = value; NotifyPropertyChanged(nameof(ValueReadOff)); }
    }

    public TeleOperationModbus(int adress, string teleOper, string command, string duration, string valueReadOn, string valueReadOff)
    {
        Adress = adress;
        TeleOper = teleOper;
        Command = command;
        Duration = duration;
        ValueReadOn = valueReadOn;
        ValueReadOff = valueReadOff;
    }
}
/// <summary>
/// One row of a scan result, with a checkbox state, a name, an address and the value read as a
/// float.
/// </summary>
public class ResultOfScanWindow : Notifier
{
    private bool isCheckedResult;
    private int adress;
    private float _value;
    private string _valueName;
    public bool IsCheckedResult
    {
        get => isCheckedResult;
        set
        {
            isCheckedResult = value;
            NotifyPropertyChanged(nameof(IsCheckedResult));
        }
    }
    public string ValueName
    {
        get => _valueName;
        set
        {
            _valueName = value;
            NotifyPropertyChanged(nameof(ValueName));
        }
    }
    public int Adress
    {
        get => adress;
        set
        {
            adress = value;
            NotifyPropertyChanged(nameof(Adress));
        }
    }

    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            NotifyPropertyChanged(nameof(Value));
        }
    }
    /// <summary>
    /// Value defaults to 0 and ValueName to an empty string, so a row can be created from an
    /// address alone.
    /// </summary>
    public ResultOfScanWindow(int adress, float value = 0, string valueName = "")
    {
        Adress = adress;
        Value = value;
        ValueName = valueName;
    }
}
