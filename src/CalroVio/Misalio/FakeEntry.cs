/*
 * Imitates a text box inside a Grid, drawing up to 13 characters one per star-width column and
 * inserting dashes before fixed positions. Text that starts with "978", or has at most 3
 * characters, uses the 13-character dash layout, and any other text uses the 10-character layout.
 * Input arrives only through InsertChar, DeleteChar and ClearChars. Each call rebuilds the string
 * and assigns it to Text. The Text setter redraws the labels, raises TextChanged and moves the
 * blinking cursor BoxView between columns. OnAppearing must be called to start the blink loop and
 * the long-tap paste gesture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using AK;
using Utils;

namespace Misalio
{
	class FakeEntry : Grid
	{
		/// <summary>
		/// Entry i is drawn before character i, with dashes before indices 3, 5, 8 and 12, so
		/// "9781234567897" shows as 978-12-345-6789-7.
		/// </summary>
		private static readonly string[] prefix13=new string[] { "", "", "", "-", "", "-", "", "", "-", "", "", "", "-" };
		/// <summary>
		/// Dashes go before indices 2, 5 and 9, so "0123456789" shows as 01-234-5678-9. The table
		/// has 13 entries so longer text still indexes safely.
		/// </summary>
		private static readonly string[] prefix10=new string[] { "", "", "-", "", "", "-", "", "", "", "-", "", "", "" };
		
		private CancellationTokenSource cursorCts;
		private string text;
		private int cursorPosition;

		private readonly Label hint;
		/// <summary>
		/// Holds only the 13 labels that show characters. The constructor builds a 14th label that
		/// receives taps but never text.
		/// </summary>
		private readonly Label[] chars;
		private readonly View cursorView;
		private readonly GestureView2 pasteGesture;

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EventArgs> PasteGesture;

		public string Text
		{
			get { return text; }
			set
			{
				// Null becomes empty and anything past 13 characters is dropped, so a 15-character
				// value keeps its first 13.
				var newValue = new string((value ?? "").ToCharArray().Take(13).ToArray());
				if (text != newValue)
				{
					var oldValue = text;
					text = newValue;
					
					var prefix=text.StartsWith("978")||text.Length<=3? prefix13 : prefix10;
					var characters = text.ToCharArray().Select(it => it + "").ToArray();
					for (var i = 0; i < chars.Length; i++)
					{
						// Past the end of the text this yields null, which clears that label.
						var ch = characters.ElementAtOrDefault(i);
						if (!string.IsNullOrEmpty(ch)) ch = prefix[i] + ch;
						// Labels are assigned only on change to avoid redundant UI updates.
						if (chars[i].Text != ch) chars[i].Text = ch;
					}

					hint.IsVisible = string.IsNullOrEmpty(value);
					TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));

					// The cursor jumps to the end only when the text actually changed. InsertChar
					// and DeleteChar then overwrite this position.
					CursorPosition = characters.Length;
				}
			}
		}

		public Color TextColor
		{
			set
			{
				foreach (var it in chars)
					it.TextColor = value;
			}
		}

		public string Hint
		{
			set { hint.Text = value; }
		}

		public Color HintColor
		{
			set { hint.TextColor = value; }
		}

		public double FontSize
		{
			set
			{
				foreach (var it in chars)
					it.FontSize = value;
				hint.FontSize = value;
			}
		}

		private int CursorPosition
		{
			get => cursorPosition;
			set
			{
				// Clamp bounds the column by the text length, so the cursor sits at most one
				// column past the last character.
				cursorPosition = value.Clamp(0, Text.Length);
				Grid.SetColumn(cursorView, cursorPosition);
			}
		}

		public FakeEntry()
		{
			text = "";

			Padding = new Thickness(5);
			ColumnSpacing = 0;

			// Columns 0–12 hold characters, column 13 is a fixed 30-unit column for the extra
			// label, and column 14 auto-sizes to the paste gesture view.
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
			};

			// This local shadows the field so that all 14 labels can be built before the field
			// keeps the first 13.
			var chars = new Label[14];
			hint = new Label
			{
				InputTransparent = true,
				VerticalTextAlignment = TextAlignment.Center,
			};
			AddToGrid(hint, left: 0, right: 15, top: 0, bottom: 1);
			for (var i = 0; i <= 13; i++)
			{
				// The for variable is shared across iterations, so each tap command needs this
				// copy or every label would set the cursor to 14.
				var fieldPos = i;
				var label = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					GestureRecognizers =
					{
						new TapGestureRecognizer
						{
							Command = new Command(() => { CursorPosition = fieldPos; })
						}
					}
				};
				AddToGrid(chars[i] = label, left: i, top: 0);
			}

			this.chars = chars.Take(13).ToArray();

			pasteGesture = new GestureView2();
			AddToGrid(pasteGesture, left: 14, top: 0);


			pasteGesture.GestureRecognizers2.Add(Tuple.Create<AK.GestureRecognizer, Action>(new LongTapGestureRecognizer(), () => { PasteGesture?.Invoke(this, EventArgs.Empty); }));

			// The cursor starts in column 3 until the first text change or tap repositions it.
			AddToGrid(
				cursorView = new BoxView { WidthRequest = 2, BackgroundColor = Colors.Black, HorizontalOptions = LayoutOptions.Start },
				left: 3, top: 0
			);
		}

		/// <summary>
		/// The blink loop shows the cursor for 700 ms and hides it for 500 ms. Cancellation is
		/// checked only between cycles, so a running cycle completes first.
		/// </summary>
		public void OnAppearing(CancellationToken parentToken)
		{
			Tasks.Async(async () =>
			{
				try
				{
					var cursorToken = Tasks.NewCts(ref cursorCts, parentToken).Token;
					while (!cursorToken.IsCancellationRequested)
					{
						cursorView.BackgroundColor = Colors.Black;
						await Task.Delay(700);
						cursorView.BackgroundColor = Colors.Transparent;
						await Task.Delay(500);
					}
					CalroVioLoggerBuilder.Shared.Info("Cursor blinking Task finished");
				}
				catch (Exception ex)
				{
					CalroVioLoggerBuilder.Shared.Error(ex);
				}
			}).DoNotAwait();

			pasteGesture.Start(parentToken);
		}

		public void InsertChar(char c)
		{
			// At 13 characters further input is ignored.
			if (Text.Length >= 13)
				return;

			var pos = CursorPosition;
			var sb = new List<char>();
			
			// Copies the characters before the cursor, then c, then the rest. For "978" with the
			// cursor at 1, inserting '5' gives "9578" with the cursor at 2.
			for (var i = 0; i < CursorPosition && i < Text.Length; i++)
				sb.Add(Text[i]);
			
			sb.Add(c);

			for (var i = CursorPosition; i < Text.Length; i++)
				sb.Add(Text[i]);
			
			Text = new string(sb.ToArray());
			CursorPosition = pos + 1;
		}

		public void DeleteChar()
		{
			var pos = CursorPosition;
			var sb = new List<char>();
			
			// Removes the character just before the cursor, like backspace. For "9578" with the
			// cursor at 2 this gives "978" with the cursor at 1, and at cursor 0 nothing is
			// removed and the cursor stays at 0.
			for (var i = 0; i < CursorPosition - 1 && i < Text.Length; i++)
				sb.Add(Text[i]);

			for (var i = CursorPosition; i < Text.Length; i++)
				sb.Add(Text[i]);
			
			Text = new string(sb.ToArray());
			CursorPosition = pos - 1;
		}

		public void ClearChars()
		{
			Text = "";
			CursorPosition = 0;
		}

		/// <summary>
		/// right and bottom are exclusive, so spans equal right − left and bottom − top.
		/// </summary>
		private void AddToGrid(View view, int left, int right, int top, int bottom)
		{
			Children.Add(view);
			SetColumn(view, left);
			SetColumnSpan(view, right - left);
			SetRow(view, top);
			SetRowSpan(view, bottom - top);
		}
		
		private void AddToGrid(View view, int left, int top)
		{
			Children.Add(view);
			SetColumn(view, left);
			SetRow(view, top);
		}
	}
}
