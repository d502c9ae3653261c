/*
 * Serves as the base for view models that hold the attributes of one diagram element. It keeps the
 * owning element passed to the constructor, raises change notices, and offers virtual hooks that
 * subclasses override to read attributes from an element's XML and write them back. The base hooks
 * do nothing: FromXElement ignores its input and ToXElement returns the same element. Overrides
 * therefore call base first and then handle their own attributes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Представление атрибутов структурного элемента схемы.
    /// </summary>
    internal abstract class EntityAttributesViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters call this after a real change. CallerMemberName fills in the calling property's
        /// name when none is given, but subclasses may pass an XML attribute name instead.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region XML Serialization

        /// <summary>
        /// Static members are not virtual, so each subclass hides this with its own new member, and
        /// the empty title is seen only when it is read through this base type.
        /// </summary>
        public static string TypeNameForPropertiesDialogTitle => string.Empty;

        /// <summary>
        /// Looks up the help topic by the runtime type, so each subclass gets its own topic without
        /// overriding anything. A null result becomes an empty string.
        /// </summary>
        public string HelpTopic => Tumbleweed.Helpers.Help.TopicOf(GetType()) ?? string.Empty;

        /// <summary>
        /// Выполняет разбор элемента схемы из XML.
        /// </summary>
        /// <param name="xelement">Элемент схемы.</param>
        public virtual void FromXElement(XElement xelement) { }

        /// <summary>
        /// Выполянет сборку XML для атрибутов элемента схемы.
        /// </summary>
        /// <param name="xelement">Элемент схемы.</param>
        /// <returns>XML для атрибутов элемента схемы.</returns>
        public virtual XElement ToXElement(XElement xelement) => xelement;
        #endregion

        /// <summary>
        /// Вычисляет и сохраняет информацию размера и подсказки к акриптору (если он был задан),
        /// используемых при выполении диагспорта (drag'n'drop).
        /// </summary>
        public virtual void InitializeDragObject() { }

        /// <summary>
        /// Элемент (блок) для которого заданы атрибуты.
        /// </summary>
        public DiagramEntityViewModel DiagramEntity { get; private set; }

        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        /// <param name="diagramEntity">Элемент (блок) для которого будут заданы свойства.</param>
        public EntityAttributesViewModel(DiagramEntityViewModel diagramEntity)
        {
            // Set only here. Subclasses use it to warn the owning element before they change a
            // value.
            DiagramEntity = diagramEntity;
        }
    }
}
