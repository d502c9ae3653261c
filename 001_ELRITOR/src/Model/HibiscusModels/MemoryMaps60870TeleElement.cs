/*
 * A measurement mapping model pairs one TeleElement101 source with the first and second servers'
 * memory-map entries. It supplies a list label, pushes the source's signal identifier into the
 * entries in GetIDs, and binds the shared activate/deactivate handlers and the caller's per-server
 * group lists.
 */
using Configuration.Sections;
using Helpers;
using System.ComponentModel;
using System.Windows;
using ELRITOR.Command;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Данные маппинга элемента телеизмерения
    /// </summary>
    public class MemoryMaps60870TeleElement : MemoryMaps60870Input
    {
        private TeleElement101 TeleElement101;

        /// <summary>
        /// Получить название для отображения
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            // The label combines the GetDescription text of the first server's
            // ElementTypeIdentifier, cast to CardDataElementEnum, with the source address and
            // name, so CardDataElementServ1 must be non-null.
            CardDataElementEnum cardDataElement = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return cardDataElement.GetDescription() + ":" + TeleElement101.Address + " - " + TeleElement101.IdentifiersName;
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public override void GetIDs()
        {
            // Only the second server's entry is null-checked, so the first must be present before
            // GetIDs is called.
            CardDataElementServ1.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            if (CardDataElementServ2 != null)
            {
                CardDataElementServ2.UniqueSignalIdentifier = TeleElement101.SignalIdentifier;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="cardDataElementServ1">Сервер 1</param>
        /// <param name="cardDataElementServ2">Сервер 2</param>
        /// <param name="teleElement101">ТС Модели</param>
        public MemoryMaps60870TeleElement(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, TeleElement101 teleElement101, BindingList<TypeAndValue> ConfigurationGroupS1, BindingList<TypeAndValue> ConfigurationGroupS2)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            TeleElement101 = teleElement101;

            // The commands dispatch to the virtual handlers, which toggle ActivityIndicator and
            // raise the IsEnabled notices; the group lists below are held by reference.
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
