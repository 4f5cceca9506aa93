/*
 * Lets XAML attach a message type name to an element so that the element's default event publishes
 * a new instance of that type. Setting the attached string parses it into one Caliburn.Micro
 * trigger. The trigger carries an ActionMessage that calls "PublishMessage" with the created
 * instance and the event args. On each change, the triggers added for the previous value are taken
 * out of the element's Interaction triggers before the new ones go in. A private attached property
 * remembers which triggers this class owns.
 */
using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Xaml.Behaviors;
using DependencyPropertyHelper = Caliburn.Micro.DependencyPropertyHelper;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;

namespace CalsaTra.General
{
    public static class Message
    {
        public static readonly DependencyProperty PublishMessageProperty =
            DependencyPropertyHelper.RegisterAttached(
                "PublishMessage",
                typeof(string),
                typeof(Message),
                null, OnPublishMessageChanged);

        /// <summary>
        /// Holds only the triggers this class added, so a later change removes exactly those and
        /// leaves triggers declared elsewhere in place.
        /// </summary>
        private static readonly DependencyProperty MessageTriggersProperty =
            DependencyPropertyHelper.RegisterAttached(
                "MessageTriggers",
                typeof(TriggerBase[]),
                typeof(Message),
                null, null);

        public static void SetPublishMessage(DependencyObject d, string attachText)
        {
            d.SetValue(PublishMessageProperty, attachText);
        }

        public static string GetPublishMessage(DependencyObject d)
        {
            return d.GetValue(PublishMessageProperty) as string;
        }

        private static void OnPublishMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            var triggers = Interaction.GetTriggers(d);

            var messageTriggers = (TriggerBase[])d.GetValue(MessageTriggersProperty);
            // Old triggers must go before new ones are added; otherwise switching the message
            // would leave the previous message firing as well.
            messageTriggers?.Apply(x => triggers.Remove(x));

            var newTriggers = Parse(d, e.NewValue as string);
            newTriggers.Apply(triggers.Add);

            // Blank text yields an empty array, and the tracking value is then cleared instead of
            // holding an empty array.
            if (newTriggers.Length > 0)
            {
                d.SetValue(MessageTriggersProperty, newTriggers);
            }
            else
            {
                d.ClearValue(MessageTriggersProperty);
            }
        }

        private static TriggerBase[] Parse(DependencyObject target, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return Array.Empty<TriggerBase>();
            }

            // Caliburn.Micro routes this to a method named PublishMessage on the bound target,
            // such as the one on B2BScreen or B2BConductor, taking (object, RoutedEventArgs).
            var message = new ActionMessage { MethodName = "PublishMessage" };
            message.Parameters.Add(new Parameter { Value = InstantiateMessage(text) });
            // "$eventArgs" is Caliburn.Micro's special value for the args of the event that fired
            // the trigger.
            message.Parameters.Add(new Parameter { Value = "$eventArgs" });

            // The trigger listens to the default event that ConventionManager defines for the
            // target's element type.
            var element = ConventionManager.GetElementConvention(target.GetType()).CreateTrigger();
            element.Actions.Add(message);

            return new TriggerBase[] { element };
        }

        private static object InstantiateMessage(string messageTypeName)
        {
            // Matches on simple name across all loaded assemblies. If no name matches, First
            // throws; if several match, the first one enumerated wins. CreateInstance needs a
            // parameterless constructor.
            var messageType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetExportedTypes())
                .First(t => t.Name == messageTypeName);

            return Activator.CreateInstance(messageType);
        }
    }
}
