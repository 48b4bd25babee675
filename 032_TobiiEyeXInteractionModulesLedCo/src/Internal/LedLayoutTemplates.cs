/*
 * Fills a list builder with the LEDs of a full-size ISO keyboard, 105 keys in total. One reusable
 * LED builder moves across six rows and adds a built LED for each key. The template passed in
 * supplies the vertical start of the first two rows and the horizontal starts of the function-key
 * groups, the system-key column and the keypad, so these clusters line up from row to row. Order
 * matters: the code relies on the builder keeping position, size and properties between calls, so
 * each key takes whatever the previous steps left and only changed values are set again.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    internal static class LedLayoutTemplates
    {
        public static LedListBuilder AddStandardKeyboardLayoutTemplateFromKnownLocations(
            LedListBuilder layoutBuilder, LedBuilder2D ledBuilder, KeyboardLedLayoutTemplate template)
        {
            ledBuilder.Location(0, 0, LocationReference.TopLeft).SetStandardKeySize();
            // Properties are set once here and never changed, so every key in the layout gets the
            // same direction and category.
            ledBuilder.Properties(LedProperty.DirectionUp | LedProperty.CategoryKey);

            //// First row was measured manually to match physical ISO keyboard
            ledBuilder.LocationV(template.KeyboardTopRowVMillimeters);
            // Escape sits at U 0 on the template's top-row V, and that vertical position stays for
            // the rest of the row.
            layoutBuilder.Add(ledBuilder.Id(LedId.Escape).Build());

            // Each group of four function keys restarts at its own template U, and the keys within
            // a group step right from there.
            ledBuilder.LocationU(template.FunctionKeyGroupF1ToF4LeftUMillimeters);
            layoutBuilder
                .Add(ledBuilder.Id(LedId.F1).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F2).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F3).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F4).Build());

            ledBuilder.LocationU(template.FunctionKeyGroupF5ToF8LeftUMillimeters);
            layoutBuilder
                .Add(ledBuilder.Id(LedId.F5).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F6).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F7).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F8).Build());

            ledBuilder.LocationU(template.FunctionKeyGroupF9ToF12LeftUMillimeters);
            layoutBuilder
                .Add(ledBuilder.Id(LedId.F9).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F10).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F11).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F12).Build());

            ledBuilder.LocationU(template.KeyboardSystemKeysLeftUMillimeters);
            // PrintScreen, ScrollLock and Pause end the top row in the system-key column. The same
            // U is reused later for Insert, Delete and the arrow keys, which keeps that three-key
            // column aligned.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.PrintScreen).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.ScrollLock).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Pause).Build());

            //// Second row (~ 1 2 3...)
            ledBuilder.Location(template.KeyboardTopRowPlusOneUMillimeters, template.KeyboardTopRowPlusOneVMillimeters, LocationReference.TopLeft);
            // Backspace is given double the standard width. That size would carry into Insert,
            // which is why Insert resets to the standard size.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.GraveAccentAndTilde).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.One).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Two).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Three).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Four).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Five).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Six).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Seven).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Eight).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Nine).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Zero).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Dash).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Equals).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Backspace).Size(LedBuilder2D.StandardKeyWidth() * 2, LedBuilder2D.StandardKeyHeight()).Build());

            //// Insert, home, page up
            ledBuilder.LocationU(template.KeyboardSystemKeysLeftUMillimeters);
            // Insert, Home and PageUp share the second row's V set above; only U changes.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.Insert).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Home).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.PageUp).Build());

            //// Num lock, keypad divide,  keypad asterisk and keypad minus
            ledBuilder.LocationU(template.KeypadLeftUMillimeters);
            // Every keypad row reuses the keypad U.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.NumLock).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumSlash).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumAsterisk).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumMinus).Build());

            //// Third row (tab Q and B)
            ledBuilder.LocationU(0).TranslateDown();
            // Tab gets a fixed width of 28.05 and Q resets to the standard size. Return is moved
            // to a fixed U of 264 and made two rows high, so the next row has no key of its own
            // there.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.Tab).Size(28.05f, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Q).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.W).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.E).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.R).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.T).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Y).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.U).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.I).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.O).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.P).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.OpenBracket).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.ClosedBracket).Build())
                .Add(ledBuilder.TranslateRight().LocationU(264.0f).Id(LedId.Return).Size(23f, 2 * LedBuilder2D.StandardKeyHeight()).Build());

            //// Delete, end and page down
            ledBuilder.LocationU(template.KeyboardSystemKeysLeftUMillimeters);
            // Delete resets the size left by Return.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.Delete).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.End).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.PageDown).Build());

            //// Keypad 7, 8, 9, and plus
            ledBuilder.LocationU(template.KeypadLeftUMillimeters);
            // NumPlus is two rows high, so it also covers the fourth keypad column of the next
            // row.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.NumSeven).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumEight).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumNine).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumPlus).Size(LedBuilder2D.StandardKeyWidth(), 2 * LedBuilder2D.StandardKeyHeight()).Build());

            //// Forth row (caps lock A and ยง)
            ledBuilder.SetStandardKeySize();
            // The size is reset before moving down here and at the sixth row, because the previous
            // key is double height. At the third and fifth rows the previous key is already
            // standard size. CapsLock is 34 wide, and this row ends at NonUSNumberSign while
            // Return from the row above spans this row too.
            ledBuilder.LocationU(0).TranslateDown();
            layoutBuilder
                .Add(ledBuilder.Id(LedId.CapsLock).Size(34, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.A).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.S).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.D).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.F).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.G).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.H).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.J).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.K).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.L).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Semicolon).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Apostrophe).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NonUSNumberSign).Build());

            //// Keypad 4, 5 and 6
            ledBuilder.LocationU(template.KeypadLeftUMillimeters);
            // Only three keypad keys are added here, because NumPlus from the row above fills the
            // fourth column.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.NumFour).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumFive).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumSix).Build());

            //// Fifth row (shift < > Z)
            ledBuilder.LocationU(0).TranslateDown();
            // Left shift is 23 wide and followed by NonUsBackslash; right shift takes a fixed
            // width of 53.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.KeyboardLeftShift).Size(23f, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NonUsBackslash).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Z).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.X).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.C).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.V).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.B).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.N).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.M).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Comma).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Period).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.ForwardSlash).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.KeyboardRightShift).Size(53, LedBuilder2D.StandardKeyHeight()).Build());

            //// Up arrow
            ledBuilder.LocationU(template.KeyboardSystemKeysLeftUMillimeters).SetStandardKeySize().TranslateRight();
            // The line above moves one key right of the system-key column, which puts the up arrow
            // in the middle of the three arrow keys below. SetStandardKeySize there also drops
            // right shift's width.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.UpArrow).SetStandardKeySize().Build());

            //// Keypad 1, 2, 3  and enter
            ledBuilder.LocationU(template.KeypadLeftUMillimeters);
            // Enter, like NumPlus, is two rows high, so it also covers the fourth keypad column of
            // the last row.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.NumOne).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumTwo).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumThree).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Enter).Size(LedBuilder2D.StandardKeyWidth(), 2 * LedBuilder2D.StandardKeyHeight()).Build());

            //// Sixt row ctrl windows alt and space etc.
            ledBuilder.SetStandardKeySize();
            ledBuilder.LocationU(0).TranslateDown();
            // Keys without their own Size take the width last set: LeftAlt reuses LeftGui's 23,
            // and RightGui and Application reuse RightAlt's 23. Space takes a fixed width of 110.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.KeyboardLeftControl).Size(28f, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.KeyboardLeftGui).Size(23f, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.KeyboardLeftAlt).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Space).Size(110f, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.KeyboardRightAlt).Size(23f, LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.KeyboardRightGui).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.Application).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.KeyboardRightControl).Size(28f, LedBuilder2D.StandardKeyHeight()).Build());

            //// Keyboard arrow keys
            ledBuilder.LocationU(template.KeyboardSystemKeysLeftUMillimeters);
            // This is still the last row, so there is no downward move; each arrow key sets the
            // standard size explicitly.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.LeftArrow).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.DownArrow).SetStandardKeySize().Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.RightArrow).SetStandardKeySize().Build());

            //// Keypad zero, period
            ledBuilder.LocationU(template.KeypadLeftUMillimeters);
            // NumZero is double width, so NumPeriod, one step to the right, resets to the standard
            // size.
            layoutBuilder
                .Add(ledBuilder.Id(LedId.NumZero).Size(2 * LedBuilder2D.StandardKeyWidth(), LedBuilder2D.StandardKeyHeight()).Build())
                .Add(ledBuilder.TranslateRight().Id(LedId.NumPeriod).SetStandardKeySize().Build());

            // Returns the same builder that was passed in; a later Build on it checks the IDs for
            // duplicates.
            return layoutBuilder;
        }
    }
}
