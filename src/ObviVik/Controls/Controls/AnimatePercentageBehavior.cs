/*
 * Animates a FillableCircleView's Percent toward this behavior's bindable Percentage. Each
 * Percentage change, and the moment the behavior attaches, starts a 2500 ms CubicInOut animation
 * on the view's Percent.
 */
using System;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class AnimatePercentageBehavior : Behaviors.BehaviorBase<FillableCircleView>
    {
        /// <summary>
        /// A new Guid per instance keeps this behavior's animation name distinct from any other
        /// behavior's on the same view.
        /// </summary>
        private string _name = $"{nameof(AnimatePercentageBehavior)}-{Guid.NewGuid()}";

        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(
            nameof(Percentage),
            typeof(float),
            typeof(AnimatePercentageBehavior),
            default(float), 
            BindingMode.TwoWay,
            propertyChanged: OnPercentageChanged);

        public float Percentage
        {
            get => (float)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }

        protected override void OnAttachedTo(FillableCircleView bindable)
        {
            base.OnAttachedTo(bindable);
            // Changes that arrived while AssociatedObject was null were skipped, so the current
            // value is replayed here.
            OnPercentageChanged(Percentage);
        }

        private void OnPercentageChanged(float value)
        {
            var view = AssociatedObject;
            if (view == null)
                return;

            // Always starts from 0, not the current Percent, so going from 0.5 to 0.6 refills the
            // ring from empty.
            var animation = new Animation((x) => view.Percent = (float)x, 0, value, Easing.CubicInOut);
            view.Animate(_name, animation, length: 2500);
        }

        private static void OnPercentageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (AnimatePercentageBehavior)bindable;
            behavior.OnPercentageChanged((float)newValue);
        }
    }
}
