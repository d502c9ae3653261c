using System.Globalization;

namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Блок публикации GOOSE: блок управления GSEControl из LLN0 и его адрес GSE из Communication
    /// </summary>
    public class GooseConrolBlock : Notifier
    {
        /// <summary>
        /// Блок управления в виде SCL; UpdateData переносит в него поля блока
        /// </summary>
        public GSEControl GSEControlSCL { get; private set; } = new GSEControl();

        /// <summary>
        /// Адрес публикации в виде SCL; UpdateData переносит в него поля блока
        /// </summary>
        public GSE GSESCL { get; private set; } = new GSE();

        public string Name { get; set; }

        public string AppID { get; set; }

        public string DatSet { get; set; }

        public uint ConfRev { get; set; }

        /// <summary>
        /// Минимальный интервал повтора, мс
        /// </summary>
        public Duration MinTime { get; set; } = new Duration() { Value = 10 };

        /// <summary>
        /// Максимальный интервал повтора, мс
        /// </summary>
        public Duration MaxTime { get; set; } = new Duration() { Value = 1000 };

        public int VLAN_PRIORITY { get; set; } = 4;

        public int VLAN_ID { get; set; }

        public int APPID { get; set; }

        /// <summary>
        /// MAC-адрес вида 01-0C-CD-01-00-01
        /// </summary>
        public string MacAddress { get; set; } = "01-0C-CD-01-00-01";

        /// <summary>
        /// MAC-адрес для файла конфигурации: без разделителей, строчными буквами (010ccd010001)
        /// </summary>
        public string MacAddressLower => (MacAddress ?? "").Replace("-", "").Replace(":", "").ToLowerInvariant();

        public void SetStateGSEConrol(GSEControl gSEControl)
        {
            GSEControlSCL = gSEControl;
            Name = gSEControl.Name;
            AppID = gSEControl.AppID;
            DatSet = gSEControl.DatSet;
            ConfRev = gSEControl.ConfRev;
        }

        /// <summary>
        /// APPID и VLAN-ID в SCL записаны шестнадцатеричными, VLAN-PRIORITY - десятичным
        /// </summary>
        public void SetStateGSE(GSE gSE)
        {
            GSESCL = gSE;
            if (gSE.MinTime != null)
                MinTime = gSE.MinTime;
            if (gSE.MaxTime != null)
                MaxTime = gSE.MaxTime;
            string mac = gSE.Address?.GetP("MAC-Address");
            if (mac != null)
                MacAddress = mac;
            if (int.TryParse(gSE.Address?.GetP("APPID"), NumberStyles.HexNumber, null, out int appId))
                APPID = appId;
            if (int.TryParse(gSE.Address?.GetP("VLAN-ID"), NumberStyles.HexNumber, null, out int vlanId))
                VLAN_ID = vlanId;
            if (int.TryParse(gSE.Address?.GetP("VLAN-PRIORITY"), out int vlanPriority))
                VLAN_PRIORITY = vlanPriority;
        }

        /// <summary>
        /// Переносит поля блока в GSEControl и GSE и обновляет привязки
        /// </summary>
        public void UpdateData()
        {
            GSEControlSCL.Name = Name;
            GSEControlSCL.AppID = AppID;
            GSEControlSCL.DatSet = DatSet;
            GSEControlSCL.ConfRev = ConfRev;
            GSESCL.CbName = Name;
            GSESCL.MinTime = MinTime;
            GSESCL.MaxTime = MaxTime;
            GSESCL.Address ??= new Address();
            GSESCL.Address.SetP("MAC-Address", MacAddress);
            GSESCL.Address.SetP("APPID", APPID.ToString("X4"));
            GSESCL.Address.SetP("VLAN-ID", VLAN_ID.ToString("X3"));
            GSESCL.Address.SetP("VLAN-PRIORITY", VLAN_PRIORITY.ToString());
            NotifyPropertyChanged(null);
        }
    }
}
