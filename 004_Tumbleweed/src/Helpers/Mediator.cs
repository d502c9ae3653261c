/*
 * Passes messages between parts that do not know each other. A registered object receives a
 * message in each of its methods marked [MediatorMessageSink(message)]; the method takes the
 * message's parameter or nothing. Registered objects are held weakly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tumbleweed.Helpers
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    internal sealed class Mediator
    {
        public static Mediator Instance { get; } = new Mediator();

        private readonly List<(WeakReference Target, MethodInfo Method, string Message)> sinks = new List<(WeakReference, MethodInfo, string)>();

        public void Register(object colleague)
        {
            foreach (var method in colleague.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (var attribute in method.GetCustomAttributes<MediatorMessageSinkAttribute>())
                    sinks.Add((new WeakReference(colleague), method, attribute.Message));
            }
        }

        public void NotifyColleagues(string message, object parameter)
        {
            sinks.RemoveAll(sink => !sink.Target.IsAlive);
            foreach (var sink in sinks.Where(s => s.Message == message).ToList())
            {
                object target = sink.Target.Target;
                if (target != null)
                    sink.Method.Invoke(target, sink.Method.GetParameters().Length == 0 ? null : new[] { parameter });
            }
        }
    }
}
