/*
 * A behavior that keeps its own BindingContext equal to that of the element it is attached to, so
 * bindings declared on the behavior resolve against that element's data.
 */
using System;
using Xamarin.Forms;

namespace DrateRix
{
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T visualElement)
        {
            base.OnAttachedTo(visualElement);
            this.AssociatedObject = visualElement;

            if (visualElement.BindingContext != null)
                this.BindingContext = visualElement.BindingContext;

            // Later context changes are mirrored through OnBindingContextChanged, and the handler
            // is removed again on detach.
            visualElement.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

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
