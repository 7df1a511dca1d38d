/*
 * Keeps the behavior's own BindingContext equal to that of the element it is attached to, so
 * bindings declared on the behavior resolve against the element's view model. On attach it stores
 * the element, copies any existing context and subscribes to BindingContextChanged, which
 * re-copies the context until the behavior detaches.
 */
using System;
using Xamarin.Forms;
using ResourceManagement.Models;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using WelbeZa.Mobile.Infrastructure.SecurityAdal;
using System.Net.Http;
using Newtonsoft.Json;
using ResourceManagement.Extensions;
using System.Net.Http.Headers;
using Acr.UserDialogs;

namespace ResourceManagement.Renderers
{
	public class BindableBehavior<T> : Behavior<T> where T : BindableObject
	{
		public T AssociatedObject { get; private set; }

		protected override void OnAttachedTo(T visualElement)
		{
			base.OnAttachedTo(visualElement);
			AssociatedObject = visualElement;
			if (visualElement.BindingContext != null)
				BindingContext = visualElement.BindingContext;
			visualElement.BindingContextChanged += OnBindingContextChanged;
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			OnBindingContextChanged();
		}

		/// <summary>
		/// Unsubscribing stops the element's event from keeping this behavior reachable, and from
		/// updating it, after removal.
		/// </summary>
		protected override void OnDetachingFrom(T view)
		{
			view.BindingContextChanged -= OnBindingContextChanged;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			BindingContext = AssociatedObject.BindingContext;
		}
	}
}
