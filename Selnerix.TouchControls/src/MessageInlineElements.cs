/*
 * Named elements, each with an optional baseline alignment, that the [inline:name] tokens of a
 * dialog's content string look up and insert. Entries live in a dictionary keyed by name: the Add
 * helpers register them, TryGet reads them, and the enumerator exposes the raw pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace Selnerix.TouchControls
{
    /// <summary>
    /// Conveys a set inline elements per name for usage in popup messages.
    /// </summary>
    public class MessageInlineElements : IEnumerable
    {
        /* PUBLIC */
        /* PUBLIC - Methods */
        public bool TryGet(String elementName, out Object element)
        {
            return TryGet(elementName, out element, out var _);
        }

        /// <summary>
        /// On a miss, false is returned and both out values are null.
        /// </summary>
        public bool TryGet(String elementName, out Object element, out BaselineAlignment? baselineAlignment)
        {
            bool tryGetResult = elements.TryGetValue(elementName, out var tuple);

            if (tryGetResult)
            {
                element = tuple.Item1;
                baselineAlignment = tuple.Item2;
                return tryGetResult;
            }
            else
            {
                element = null;
                baselineAlignment = null;
                return tryGetResult;
            }
        }

        /// <summary>
        /// No alignment is stored, so when a UIElement is inserted its VerticalAlignment decides
        /// its placement.
        /// </summary>
        public void Add(String elementName, Object element)
        {
            AddImpl(elementName, element, null);
        }

        public void Add(String elementName, Object element, BaselineAlignment baselineAlignment)
        {
            AddImpl(elementName, element, baselineAlignment);
        }

        private void AddImpl(String elementName, Object element, BaselineAlignment? baselineAlignment = null)
        {
            // Dictionary.Add throws on a name that is already registered, so each name can be
            // added once; a null name throws too.
            elements.Add(elementName, new Tuple<object, BaselineAlignment?>(element, baselineAlignment));
        }

        public Hyperlink AddHyperlink(String elementName, String text, Action clickAction)
        {
            var hyperlink = new Hyperlink(new Run(text));
            hyperlink.Click += (s, e) => clickAction();
            this.Add(elementName, hyperlink);
            return hyperlink;
        }

        public Hyperlink AddHyperlink(String elementName, String text, Func<Task> asyncClickAction)
        {
            var hyperlink = new Hyperlink(new Run(text));
            // Each click starts the task and resumes on the UI context after it finishes. A second
            // click while it is running starts it again.
            hyperlink.Click += async (s, e) => await asyncClickAction().ConfigureAwait(true);
            this.Add(elementName, hyperlink);
            return hyperlink;
        }

        public Hyperlink AddHyperlink(String elementName, String text, ICommand command)
        {
            var hyperlink = new Hyperlink(new Run(text))
            {
                Command = command
            };
            this.Add(elementName, hyperlink);
            return hyperlink;
        }

        /// <summary>
        /// The returned CheckBox lets the caller read IsChecked after the dialog closes. Centred
        /// content alignment lines the text up with the box.
        /// </summary>
        public CheckBox AddCheckBox(String elementName, String text, Boolean isChecked = false)
        {
            var checkbox = new CheckBox()
            {
                Content = text,
                IsChecked = isChecked,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            this.Add(elementName, checkbox);
            return checkbox;
        }

        // Enumerates the registered (name, element) pairs; lets callers fill the set with a collection initializer.
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Items are KeyValuePair entries of a name and its (element, alignment) tuple.
            return elements.GetEnumerator();
        }

        /* PRIVATE */
        /* PRIVATE - Attributes */
        private readonly Dictionary<String, Tuple<Object, BaselineAlignment?>> elements = new Dictionary<String, Tuple<Object, BaselineAlignment?>>();

    }

}
