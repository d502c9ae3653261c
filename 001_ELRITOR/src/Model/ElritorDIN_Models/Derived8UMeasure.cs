/*
 * Describes one analog parameter of an 8U module as an immutable value, and NameCombo gives the
 * text that labels it in dropdown lists.
 */
using Configuration;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public struct Derived8UMeasure
    {
        public uint Id { get; }

        public ushort Number { get; }        // Номер аналогового параметра, 1..24.
        public string Name { get; }          // Наименование аналогового параметра, строка в кодировке UTF-8.
        public byte IsUsed { get; }          // Признак использования аналогового параметра: 1 – используется, 0 – отключен.

        /// <summary>
        /// Number 3 with Name "Ua" gives "U3. Ua", and Id is not part of the label.
        /// </summary>
        public string NameCombo => $"U{Number}. {Name}";

        public Derived8UMeasure(uint id, ushort number, string name, byte isUsed)
        {
            Id = id;
            Number = number;
            Name = name;
            IsUsed = isUsed;
        }


    } 
}
