/*
 * Opens the CHM manual on the Help command, which WPF binds to F1. The topic comes from the
 * nearest Topic attached property in the visual tree, or else from a current topic set from a
 * view-model type or the selected diagram item. The class command binding is registered in the
 * static constructor, so it takes effect only once Help is first used, for instance through the
 * Topic property in XAML or a FromSelection call. The manual's path is resolved on every
 * CanExecute and Executed, so the command stays disabled while the file is missing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tumbleweed.ViewModels;
using WinForms = System.Windows.Forms;
using Log = Tumbleweed.Log;

namespace Tumbleweed.Helpers
{
    internal static class Help
    {
        /// <summary>
        /// ResolvePath looks for this name in the application folder first, then in the assembly
        /// folder.
        /// </summary>
        public const string DefaultFilename = "Руководство конфигуратора гибкой логики.chm";

        public static readonly DependencyProperty TopicProperty =
            DependencyProperty.RegisterAttached("Topic", typeof(string), typeof(Help));

        /// <summary>
        /// Fallback topic shared by all elements; null means no topic, and the manual then opens at
        /// its start.
        /// </summary>
        private static string CurrentTopic { get; set; }

        static Help()
        {
            // Глобально для всех FrameworkElement: привязка ApplicationCommands.Help.
            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }

        /// <summary>
        /// Задать тему по Type ViewModel: берётся значение атрибута HelpTopic.
        /// </summary>
        public static void FromType(Type elementType)
        {
            SetCurrentTopic(TopicOf(elementType));
        }

        /// <summary>
        /// Задать тему по экземпляру ViewModel.
        /// </summary>
        public static void FromEntity(DiagramEntityViewModel entity)
        {
            SetCurrentTopic(entity?.Attributes?.HelpTopic);
        }

        /// <summary>
        /// Задать тему по текущему выделенному объекту схемы. Без единственного
        /// выделенного объекта тема сбрасывается.
        /// </summary>
        public static void FromSelection(DiagramViewModel diagram)
        {
            var selected = diagram?.SelectedItems;
            if (selected != null && selected.Count == 1 && selected[0] is DiagramEntityViewModel entity)
            {
                FromEntity(entity);
                return;
            }
            SetCurrentTopic(null);
        }

        private static void SetCurrentTopic(string topic)
        {
            // An empty topic is stored as null, so "no topic" has a single form.
            CurrentTopic = string.IsNullOrEmpty(topic) ? null : topic;
        }

        /// <summary>
        /// Вернуть тему-идентификатор справочника или null.
        /// </summary>
        public static string TopicOf(Type elementType)
        {
            if (elementType == null)
            {
                return null;
            }
            // With inherit: false only an attribute declared on this exact type counts, so a
            // derived type without its own attribute yields null.
            string topic = (Attribute.GetCustomAttribute(
                elementType,
                typeof(HelpTopicAttribute),
                inherit: false) as HelpTopicAttribute)?.Topic;
            return string.IsNullOrEmpty(topic) ? null : topic;
        }

        /// <summary>
        /// Абсолютный путь к файлу справочника. Абсолютный путь
        /// нормализуется, иначе разрешается относительно папки
        /// приложения, затем папки сборки.
        /// </summary>
        public static string ResolvePath(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }
            if (Path.IsPathRooted(filename))
            {
                return Path.GetFullPath(filename);
            }
            string candidate = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
            if (File.Exists(candidate))
            {
                return candidate;
            }
            string assemblyDir = Path.GetDirectoryName(typeof(Help).Assembly.Location);
            if (!string.IsNullOrEmpty(assemblyDir))
            {
                string combined = Path.GetFullPath(Path.Combine(assemblyDir, filename));
                if (File.Exists(combined))
                {
                    return combined;
                }
            }
            // Не нашёлся ни один из кандидатов — возвращаем первый.
            return candidate;
        }

        public static string GetTopic(DependencyObject d)
        {
            return (string)d.GetValue(TopicProperty);
        }

        public static void SetTopic(DependencyObject d, string value)
        {
            d.SetValue(TopicProperty, value);
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            string file = ResolvePath(DefaultFilename);
            // Runs on every command query, so the command becomes enabled or disabled as the file
            // appears or disappears.
            args.CanExecute = !string.IsNullOrEmpty(file) && File.Exists(file);
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            string filename = ResolvePath(DefaultFilename);
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                Log.Logger.Warn($"Help: CHM not found: \"{filename}\"");
                return;
            }

            var node = args.OriginalSource as DependencyObject;
            // An attached Topic on the element chain wins over CurrentTopic; for example, a
            // control with Topic set beats the selected block's topic.
            string topic = FindFromCommand(sender, node, n => GetTopic(n))
                ?? CurrentTopic;

            Log.Logger.Debug($"Help: filename=\"{filename}\", topic=\"{topic}\"");

            if (!string.IsNullOrEmpty(topic))
            {
                WinForms.Help.ShowHelp(null, filename, WinForms.HelpNavigator.Topic, topic);
            }
            else
            {
                WinForms.Help.ShowHelp(null, filename);
            }
        }

        // Сначала идём по визуальному дереву от OriginalSource,
        // затем от sender, если он отличается от источника.
        private static string FindFromCommand(object sender, DependencyObject original, Func<DependencyObject, string> getter)
        {
            string topic = FindAttached(original, getter);
            var senderNode = sender as DependencyObject;
            // The sender chain is searched only when the source chain gave nothing and the sender
            // is a different object, so the same chain is not walked twice.
            if (string.IsNullOrEmpty(topic) && !ReferenceEquals(original, senderNode))
            {
                topic = FindAttached(senderNode, getter);
            }
            return topic;
        }

        private static string FindAttached(DependencyObject origin, Func<DependencyObject, string> getter)
        {
            // Climbs through visual parents to the root and stops at the first non-empty value.
            for (var node = origin; node != null; node = VisualTreeHelper.GetParent(node))
            {
                string topic = getter(node);
                if (!string.IsNullOrEmpty(topic))
                {
                    return topic;
                }
            }
            return null;
        }
    }
}
