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
    public class MemoryMaps60870TS_RTU : MemoryMaps60870Input
    {
        /// <summary>
        /// Данные одного элемента ТС из МЭК101
        /// </summary>
        TeleElementSignal TeleElement101;

        /// <summary>
        /// Получить название для отображения
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            CardDataElementEnum cardDataElement = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return cardDataElement.GetDescription() + ":" + TeleElement101.Address + " - " + TeleElement101.IdentifiersName;
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public override void GetIDs()
        {
            CardDataElementServ1.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            if (CardDataElementServ2 != null)
            {
                CardDataElementServ2.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ConfigurationGroupS1">Список занчений перечисления</param>
        /// <param name="ConfigurationGroupS2">Список занчений перечисления</param>
        /// <param name="cardDataElementServ1">Сервер 1</param>
        /// <param name="cardDataElementServ2">Сервер 2</param>
        /// <param name="teleElement101">ТС Модели</param>
        public MemoryMaps60870TS_RTU(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, TeleElementSignal teleElement101
            , BindingList<TypeAndValue> ConfigurationGroupS1, BindingList<TypeAndValue> ConfigurationGroupS2)
        {
            // There is no null check here. GetName and GetIDs later assume that server 1 and the
            // signal element are set.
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

    /// <summary>
    /// Данные маппинга элемента телесигнализации
    /// </summary>
    public class MemoryMaps60870TI_RTU : MemoryMaps60870Input
    {
        /// <summary>
        /// Данные одного элемента ТС из МЭК101
        /// </summary>
        TeleElementI TeleElement101;

        /// <summary>
        /// Получить название для отображения
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            CardDataElementEnum cardDataElement = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            // The address is shown in decimal followed by two-digit hex. For example 26 is shown
            // as "26(0x1A)".
            return cardDataElement.GetDescription() + ":" + TeleElement101.Address.ToString() + string.Format("(0x{0:X2})", TeleElement101.Address) + " - " + TeleElement101.IdentifiersName;
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public override void GetIDs()
        {
            CardDataElementServ1.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            if (CardDataElementServ2 != null)
            {
                CardDataElementServ2.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            }
        }

        public MemoryMaps60870TI_RTU(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, TeleElementI teleElement101
            , BindingList<TypeAndValue> ConfigurationGroupS1, BindingList<TypeAndValue> ConfigurationGroupS2)
        {
            // Same construction as the TS model. Only the signal element type and the hex display
            // of the address differ.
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
