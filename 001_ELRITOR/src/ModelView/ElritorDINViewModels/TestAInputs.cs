/*
 * Plain data holder for one analog input, with a display label, a filter time and a rounded live
 * value. Only Name, TFilterSec and ValueAInp raise change notifications.
 */
namespace ELRITOR.ModelView.ElritorDINViewModels
{
    using System;
    using ELRITOR.Model;

    public class TestAInputs : Notifier
    {
        public ushort Number { get; set; }
        public uint Id { get; set; }
        private string name = "";
        public string Name { get => name; set { name = value; NotifyPropertyChanged("Name"); } }
        public string NameCombo
        {
            get
            {
                // A Name of - shows as - alone; otherwise Number 3 with Name Pressure shows as
                // AI3. Pressure.
                if (Name != "-")
                    return $"AI{Number}. {Name}";
                else
                    return "-";
            }
        }
        public byte IsUsed { get; set; } = 1;
        public byte ActionCode { get; set; }
        public byte DotPos { get; set; }
        public float RangeOutLower { get; set; }
        public float RangeOutUpper { get; set; }
        public float StatedValueLower { get; set; }
        public float StatedValueUpper { get; set; }
        public uint TFilter { get; set; }
        public double TFilterSec
        {
            // TFilter holds thousandths of the seconds value, so 1.5 is stored as 1500 and the
            // cast drops anything finer.
            get => TFilter / 1000.0;
            set
            {
                TFilter = (uint)(value * 1000.0);
                NotifyPropertyChanged("TFilterSec");
            }
        }
        private float valueAInp;
        /// <summary>
        /// The raw value is kept and only the getter rounds to three decimals, so 1.23456 reads as
        /// 1.235.
        /// </summary>
        public float ValueAInp { get => (float)Math.Round(valueAInp, 3); set { valueAInp = value; NotifyPropertyChanged("ValueAInp"); } }
        public string Dimensionality { get; set; } = "mA";
    }
}
