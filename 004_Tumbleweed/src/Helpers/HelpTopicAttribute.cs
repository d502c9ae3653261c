/*
 * Marks a view-model class with the manual topic that Help.TopicOf reads; it applies only to
 * classes and is not inherited by derived classes.
 */
using System;

namespace Tumbleweed.Helpers
{
    /// <summary>
    /// Идентификатор раздела справочника для данного типа ФБ.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class HelpTopicAttribute : Attribute
    {
        public string Topic { get; }

        public HelpTopicAttribute(string topic)
        {
            Topic = topic;
        }
    }
}
