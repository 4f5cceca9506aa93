using System;
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Common.Infra.Boot.Modules;

/// <summary>
/// An <see cref="Autofac"/> module that auto-subscribes instances of types that implement <see cref="IListen"/>
/// to the aggregation service.
/// This subscription is automatically undone when the activation lifetime scope is disposed.
/// </summary>
public sealed class EventAggregationAutoSubscriptionModule : Autofac.Module
{
	/// <summary>
	/// Adds the subscription step to every registration's resolve pipeline.
	/// </summary>
	protected override void AttachToComponentRegistration(IComponentRegistryBuilder registry, IComponentRegistration registration)
	{
		registration.PipelineBuilding += (_, pipeline) =>
		{
			// Placed at the end of the Activation phase, so each new instance is subscribed once,
			// right after it is created.
			pipeline.Use(PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, SubscribeListener);
		};
	}

	private static void SubscribeListener(ResolveRequestContext c, Action<ResolveRequestContext> next)
	{
		// Resolve first so the instance exists, then subscribe it.
		next(c);
		if (c.Instance is not IListen handler) return;

		var eventAggregator = c.ActivationScope.Resolve<IEvents>();
		eventAggregator.Subscribe(handler);

		var disposable = new DisposableAction(() => eventAggregator.Unsubscribe(handler));

		// Unsubscribe is tied to the activation scope's disposal, so the handler stops receiving
		// events when that scope ends.
		c.ActivationScope.Disposer.AddInstanceForDisposal(disposable);
	}

	private class DisposableAction : Autofac.Util.Disposable
	{
		public DisposableAction(Action action) => Action = action;

		private Action Action { get; }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Runs the action only on explicit disposal, not from a finalizer.
			if (disposing) Action();
		}
	}
}
