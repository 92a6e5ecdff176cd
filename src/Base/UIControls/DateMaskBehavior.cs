/*
 * Formats date text in an Entry as the user types, against the mask "xx/xx/xxxx". On each text
 * change the text is cleaned, zero-padded where a lone digit cannot start a two-digit part, and
 * given slashes at the mask's slash positions. It is then trimmed of surplus characters in each
 * part and held to the mask length.
 */
using TorvaNia.Base.Services;
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    // các đoạn mã thêm dấu / tại lần nhập đầu tiên khi đang gõ chữ
    public class DateMaskBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Maps each mask index to its separator character; for this mask it holds indexes 2 and 5,
        /// both '/'.
        /// </summary>
        private IDictionary<int, char> _positions;
        private readonly string _mask = "xx/xx/xxxx";
        private readonly char _specialChar = '/';

        public DateMaskBehavior()
        {
            SetPositions();
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void SetPositions()
        {
            _positions = new Dictionary<int, char>();

            for (var i = 0; i < _mask.Length; i++)
            {
                if (_mask[i] == _specialChar)
                {
                    _positions.Add(i, _mask[i]);
                }
            }
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var currentText = entry.Text;
            if (currentText == null)
            {
                return;
            }

            currentText = Validator.Instance.Date.Clean(currentText);

            char[] month01 = { '0', '1' };
            // A lone first digit other than 0 or 1 gets a leading zero, so typing "5" becomes
            // "05".
            if (currentText.Length == 1 && (!month01.Contains(currentText[0])))
            {
                currentText = currentText.Insert(0, "0");
            }
            currentText = FormatDateStringSlashes(currentText);

            char[] _0123 = { '0', '1', '2', '3' };
            // A digit above 3 at index 3 is zero-padded, so "05/4" becomes "05/04" before the
            // second slash pass.
            if (currentText.Length == 4 && (!_0123.Contains(currentText[3])))
            {
                currentText = currentText.Insert(3, "0");
            }
            currentText = FormatDateStringSlashes(currentText);

            currentText = ValidateDateFormat(currentText);

            // Drops the last character when the text is longer than the mask's ten characters.
            if (currentText.Length > _mask.Length)
            {
                currentText = currentText.Remove(currentText.Length - 1);
            }

            // Assigning Text raises TextChanged again when the value differs, so this handler then
            // runs on its own output.
            entry.Text = currentText;
        }


        private string FormatDateStringSlashes(string text)
        {
            var formatedText = text;

            foreach (var pos in _positions)
            {
                // Positions past the end of the text are skipped, so the slash at index 2 appears
                // only once a third character exists.
                if (text.Length >= (pos.Key + 1))
                {
                    String posValue = pos.Value.ToString();
                    String tValue = text.Substring(pos.Key, 1);

                    // dùng đếm thủ công để tránh bị lôi ra 2 cái '/' (miến dịch) vì gõ '0' quá sớm
                    int foundCount = 0;
                    for (var i = 0; i < text.Length; i++)
                    {
                        if (text[i].ToString() == posValue) foundCount++;
                    }
                    // Number of slash positions in the mask (2); compared with foundCount, it
                    // stops insertion once the text already holds that many slashes.
                    int foundCount2 = _positions.Where(x => x.Value.ToString() == posValue).Count();

                    // "053" gets '/' at index 2 and becomes "05/3"; the next position is checked
                    // in the text with this slash in it, so "05032000" becomes "05/03/2000".
                    if (tValue != posValue && foundCount < foundCount2)
                    {
                        text = formatedText = text.Insert(pos.Key, posValue);
                    }


                }
            }

            return formatedText;
        }

        private string ValidateDateFormat(string text)
        {
            // Each part loses at most one character: the first loses its third, the second its
            // first and the third its fifth, so "05/034/2000" becomes "05/34/2000".
            string[] parsedDateText = text.Split(_specialChar);

            if (parsedDateText.Length >= 1 && parsedDateText[0].Length > 2)
            {
                parsedDateText[0] = parsedDateText[0].Remove(2, 1);
            }

            if (parsedDateText.Length > 1 && parsedDateText[1].Length > 2)
            {
                parsedDateText[1] = parsedDateText[1].Remove(0, 1);
            }


            if (parsedDateText.Length > 2 && parsedDateText[2].Length > 4)
            {
                parsedDateText[2] = parsedDateText[2].Remove(4, 1);
            }

            return string.Join(_specialChar.ToString(), parsedDateText);
        }
    }
}
