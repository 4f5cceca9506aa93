/*
 * Wires loggers through Autofac. For each registration whose concrete type has a public
 * constructor with an ILog parameter, the module adds middleware at the start of the
 * parameter-selection phase. That middleware appends a ResolvedParameter. When the constructor
 * asks for ILog, the parameter resolves an ILog from the container and calls Init with the
 * component's short type name. Registrations without such a constructor keep the default pipeline.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using CalsaTra.Common.Domain.Log;
using System;
using System.Linq;
using System.Reflection;
using static Autofac.Core.Resolving.Pipeline.PipelinePhase;
using Module = Autofac.Module;

namespace CalsaTra.Common.Infra.Boot.Modules
{
    public class LogWireModule : Module
    {
        protected override void AttachToComponentRegistration(
            IComponentRegistryBuilder componentRegistry, 
            IComponentRegistration registration)
        {
            var type = registration.Activator.LimitType;
            // The reflection check runs once per registration at container build time. Only
            // matching types pay the cost of the extra middleware on each resolve.
            if (HasConstructorDependencyOnLogger(type))
            {
                registration.PipelineBuilding += (sender, pipeline) =>
                    pipeline.Use(ParameterSelection, MiddlewareInsertionMode.StartOfPhase, InjectLoggerViaConstructor);
            }
        }

        /// <summary>
        /// Only public constructors are inspected. One matching parameter in any of them is enough,
        /// even if Autofac later picks a different constructor.
        /// </summary>
        private bool HasConstructorDependencyOnLogger(Type type) => type.GetConstructors()
            .SelectMany(c => c.GetParameters())
            .Any(p => p.ParameterType == typeof(ILog));

        /// <summary>
        /// Runs on every resolve of a matching component. It captures the type name (for example
        /// "OrderService") so the created log is labelled with its consumer.
        /// </summary>
        private static void InjectLoggerViaConstructor(ResolveRequestContext c, Action<ResolveRequestContext> next)
        {
            var type = c.Registration.Activator.LimitType;
            var typeName = type.Name;

            // add a new constructor parameter for the logger
            c.ChangeParameters(c.Parameters.Append(
                new ResolvedParameter
                (
                    (p, i) => p.ParameterType == typeof(ILog),
                    (p, i) => CreateLogFor(i, typeName)
                )));

            // The parameter must be added before calling next, because the later
            // parameter-selection and activation steps read the changed parameter list.
            next(c);
        }

        /// <summary>
        /// Init runs on the resolved instance before it is handed to the consumer, so the first
        /// message already carries the consumer's name.
        /// </summary>
        private static ILog CreateLogFor(IComponentContext c, string typeName)
        {
            var log = c.Resolve<ILog>();
            log.Init(typeName);
            return log;
        }
    }
}
