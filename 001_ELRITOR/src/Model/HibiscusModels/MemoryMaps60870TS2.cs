/*
 * Two small mapping view-models each pair one telesignal source element with the first and second
 * servers' memory-map entries. One takes a TeleElement101 source and the other a TS2Element
 * source. Each builds the label shown in the list and copies its signal identifier into the server
 * entries when GetIDs is called. Each also binds the activate and deactivate commands to the base
 * handlers, which set ActivityIndicator to 1 or 0 and raise the related change notices.
 */
using Configuration.Sections;
using ELRITOR.Command;
using Helpers;
using System.ComponentModel;
using System.Windows;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Данные маппинга элемента телесигнализации
    /// </summary>
    public class MemoryMaps60870TS2_101 : MemoryMaps60870Input
    {
        private TeleElement101 TeleElement101;

        /// <summary>
        /// Получить название для отображения
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            // Unlike the sibling models, the prefix is the fixed label "ТС2: " rather than the
            // element type's description, so this label does not read CardDataElementServ1.
            return "ТС2: " + TeleElement101.Address + " - " + TeleElement101.IdentifiersName;
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public override void GetIDs()
        {
            // The first server's entry is written without a null check, so it must be set before
            // GetIDs runs; a null second entry is skipped and only the first gets the identifier.
            CardDataElementServ1.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            if (CardDataElementServ2 != null)
            {
                CardDataElementServ2.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            }
        }

        public MemoryMaps60870TS2_101(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2
            , TeleElement101 teleElement101, BindingList<TypeAndValue> ConfigurationGroupS1, BindingList<TypeAndValue> ConfigurationGroupS2)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            TeleElement101 = teleElement101;

            // The handlers are virtual, so these delegates run the most-derived override; in the
            // base each sets ActivityIndicator and raises IsEnabledS1/S2 plus the TU data-set
            // flags.
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            //Ссылка на перечисление для первого сервера
            GroupsComboS1 = ConfigurationGroupS1;
            // Both lists are stored by reference, so later changes the caller makes to them appear
            // in this model's combo boxes.
            GroupsComboS2 = ConfigurationGroupS2;

            //Обновить привязку 
            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Данные маппинга элемента телесигнализации
    /// </summary>
    public class MemoryMaps60870TS2_RTU : MemoryMaps60870Input
    {
        /// <summary>
        /// This field holds a TS2Element, whose members are the plural SignalIdentifiers and
        /// IdentifiersNames rather than the singular ones used by the other models.
        /// </summary>
        private TS2Element TeleElement101;

        /// <summary>
        /// Получить название для отображения
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            return "ТС2: " + TeleElement101.Address0 + " : " + TeleElement101.Address0 + " - " + TeleElement101.IdentifiersNames;
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public override void GetIDs()
        {
            CardDataElementServ1.UniqueSignalIdentifier = TeleElement101.SignalIdentifiers;
            if (CardDataElementServ2 != null)
            {
                CardDataElementServ2.UniqueSignalIdentifier = TeleElement101.SignalIdentifiers;
            }
        }

        public MemoryMaps60870TS2_RTU(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, TS2Element teleElement101
            , BindingList<TypeAndValue> ConfigurationGroupS1, BindingList<TypeAndValue> ConfigurationGroupS2)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            TeleElement101 = teleElement101;

            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            //Ссылка на перечисление для первого сервера
            GroupsComboS1 = ConfigurationGroupS1;
            GroupsComboS2 = ConfigurationGroupS2;

            //Обновить привязку 
            NotifyPropertyChanged(null);
        }
    }
}
