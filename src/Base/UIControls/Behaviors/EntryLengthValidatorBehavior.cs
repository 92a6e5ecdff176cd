/*
 * Caps an Entry's text length. While attached, the behavior handles each TextChanged event, and
 * detaching unsubscribes the same handler.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.Behaviors
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;      
            // Text longer than MaxLength loses only its last character per event. Setting
            // entry.Text raises TextChanged again, so 12 characters with MaxLength 10 shrink over
            // two passes. With MaxLength left at its default of 0, any non-empty text is cut to
            // nothing.
            if(entry.Text != null && entry.Text.Length > this.MaxLength)
            {
                var text = entry.Text;
                text = text.Remove(text.Length -1);
                entry.Text = text;
            }            
        }
    }
}
