/*
 * A TextBox that accepts only numeric text in one of three styles and keeps its Text and decimal
 * Value in step. Typed characters and deletions are screened first: the handlers build the text
 * that would result and cancel the input when IsDec or IsHex rejects it. A change to Text is
 * parsed into Value, which CoerceValue clamps to Minimum and Maximum. OnValueChanged writes the
 * value back to Text only when the current Text does not already stand for the same number. Text
 * that fails to parse leaves Value as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyleMex.Controls
{
	/// <summary>
	/// NumericBoxコントロール
	/// </summary>
	public class NumericBox : System.Windows.Controls.TextBox
	{
		/// <summary>
		/// Style 依存関係プロパティ
		/// </summary>
		/// <remarks>
		/// Text 及び Value の入力文字種を制限するスタイルを設定する。
		/// </remarks>
		public static readonly DependencyProperty NumericStyleProperty
			= DependencyProperty.Register("NumericStyle", typeof(NumericStyle), typeof(NumericBox)
			, new PropertyMetadata(NumericStyle.Float));

		/// <summary>
		/// Decimal 依存関係プロパティ
		/// </summary>
		/// <remarks>
		/// Text 及び Value の小数点桁数を制限するスタイルを設定する。
		/// </remarks>
		public static readonly DependencyProperty DecimalProperty
			= DependencyProperty.Register("Decimal", typeof(int), typeof(NumericBox)
			, new PropertyMetadata(0));

		/// <summary>
		/// Value 依存関係プロパティ
		/// </summary>
		public static readonly DependencyProperty ValueProperty
			= DependencyProperty.Register("Value", typeof(decimal), typeof(NumericBox)
			, new FrameworkPropertyMetadata(decimal.One,
					FrameworkPropertyMetadataOptions.None, OnValueChanged, CoerceValue));

		/// <summary>
		/// Minimum 依存関係プロパティ
		/// </summary>
		public static readonly DependencyProperty MinimumProperty
			= DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericBox)
			, new PropertyMetadata(decimal.MinValue));

		/// <summary>
		/// Maximum 依存関係プロパティ
		/// </summary>
		public static readonly DependencyProperty MaximumProperty
			= DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericBox)
			, new PropertyMetadata(decimal.MaxValue));

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NumericBox()
		{
			return;
		}


		/// <summary>
		/// 依存関係プロパティを設定する型のコンストラクタ
		/// </summary>
		static NumericBox()
		{
			// Overriding Text's metadata here routes every Text change, whether typed or set from
			// code, through OnTextChanged.
			TextProperty.OverrideMetadata(typeof(NumericBox)
			, new FrameworkPropertyMetadata(string.Empty
			, FrameworkPropertyMetadataOptions.None, OnTextChanged));
			return;
		}


		/// <summary>
		/// スタイル
		/// </summary>
		public NumericStyle NumericStyle
		{
			get { return (NumericStyle)GetValue(NumericStyleProperty); }
			set { SetValue(NumericStyleProperty, value); }
		}


		/// <summary>
		/// 小数点以下桁数
		/// </summary>
		public int Decimal
		{
			get { return (int)GetValue(DecimalProperty); }
			set { SetValue(DecimalProperty, value); }
		}


		/// <summary>
		/// 値
		/// </summary>
		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}


		/// <summary>
		/// Value依存関係プロパティの変更通知処理
		/// </summary>
		/// <param name="d">依存関係オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private static void OnValueChanged(DependencyObject d
			, DependencyPropertyChangedEventArgs e)
		{
			var numb = d as NumericBox;
			try
			{
				// 入力中の Text が既に同じ値を表すなら書き換えない
				if((numb.NumericStyle == NumericStyle.HexNumber ? Convert.ToUInt64(numb.Text,16) : Convert.ToDecimal(numb.Text)) == (decimal)e.NewValue)
				{
					return;
				}
			}
			catch(System.FormatException)
			{
			}
			catch(System.OverflowException)
			{
			}
			catch(System.ArgumentException)
			{
			}
			// Text that could not be parsed, such as "" or a lone "-", falls through the catches
			// above and is overwritten with the value.
			switch(numb.NumericStyle)
			{
             case NumericStyle.Float :
				numb.Text = ((decimal)e.NewValue).ToString();
				break;
			case NumericStyle.HexNumber :
				// The cast to Int64 drops any fraction before hex formatting. For example, 255.7
				// becomes 255 and is written as "FF".
				numb.Text = String.Format("{0:X}",(Int64)((decimal)e.NewValue));
				break;
			case NumericStyle.Integer :
				numb.Text = ((decimal)e.NewValue).ToString();
				break;
			default :
				// Any other style writes an empty Text, which then fails to parse in
				// OnTextChanged, so Value stays as it is.
				numb.Text = string.Empty;
				break;
			}
			return;
		}


		/// <summary>
		/// Value依存関係プロパティの値を調整する
		/// </summary>
		/// <param name="d">依存関係オブジェクト</param>
		/// <param name="value">変更予定値</param>
		/// <returns>新しい値</returns>
		private static object CoerceValue(DependencyObject d, object value)
		{
			var numb = d as NumericBox;
			var val = (decimal)value;
			// The value is clamped only when Value is set. For example, with Minimum 0 and Maximum
			// 10, setting 12 yields 10. Changing Minimum or Maximum later does not re-clamp the
			// current Value.
			val = val < numb.Minimum ? numb.Minimum : val;
			val = val > numb.Maximum ? numb.Maximum : val;
			return val;
		}


		/// <summary>
		/// 最小値
		/// </summary>
		public decimal Minimum
		{
			get { return (decimal)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}


		/// <summary>
		/// 最大値
		/// </summary>
		public decimal Maximum
		{
			get { return (decimal)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}


		/// <summary>
		/// Text依存関係プロパティの変更通知処理
		/// </summary>
		/// <param name="d">依存関係オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var numb = d as NumericBox;
			try
			{
				switch(numb.NumericStyle)
				{
				case NumericStyle.Float :
					// Setting Value runs CoerceValue and then OnValueChanged. With Maximum 100,
					// typing "150" gives Value 100. Because 150 differs from 100, Text is then
					// rewritten to "100".
					numb.Value = Convert.ToDecimal((string)e.NewValue);
					break;
				case NumericStyle.HexNumber :
					numb.Value = Convert.ToUInt64((string)e.NewValue,16);
					break;
				case NumericStyle.Integer :
					numb.Value = Convert.ToDecimal((string)e.NewValue);
					break;
				default:
					numb.Value = decimal.Zero;
					break;
				}
			}
			catch(System.FormatException )
			{
			}
			catch(System.OverflowException)
			{
			}
			catch(System.ArgumentException)
			{
			}
			return;
		}
		//--------------------------------------------------
		// TextBoxクラスのメソッドオーバーライド
		//--------------------------------------------------
		/// <summary>
		/// プレビュートンネリングキー入力イベント
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// <Backspace>及び<Delete>Keyの場合
			if(e.Key==Key.Back || e.Key==Key.Delete)
			{
				string work="";
				if(SelectionLength==0)
				{
					int s = 0;
					int l = 0 ;
					if(e.Key==Key.Back)
					{
						// There is nothing before the caret to remove, so the key goes through
						// unchecked.
						if(SelectionStart==0)
						{
							return;
						}
						else
						{
							s = SelectionStart - 1;
							l = SelectionStart;
						}
					}
					if(e.Key==Key.Delete)
					{
						if(SelectionStart>=Text.Length)
						{
							return;
						}
						else
						{
							s = SelectionStart;
							l = SelectionStart + 1;
						}
					}
					// This is the text with the one character at s removed. For example, in "1.5"
					// with the caret at 1, Backspace removes "1" and leaves ".5".
					work = Text.Substring(0,s) + Text.Substring(l);
				}
				else
				{
					work = Text.Substring(0,SelectionStart) + Text.Substring(SelectionStart + SelectionLength);
				}
				// Clearing the box completely is always allowed.
				if(string.IsNullOrEmpty(work))
				{
					return;
				}
				switch(NumericStyle)
				{
				case NumericStyle.Float :	// 実数
					// Setting Handled swallows the key. In the ".5" example, IsDec fails because a
					// leading digit is required, so the deletion is blocked. When Decimal is 0,
					// the Float style accepts no decimal point at all.
					e.Handled = !IsDec(work,Decimal);	// 10進数チェック(小数点)
					break;
				case NumericStyle.HexNumber :
					e.Handled = !IsHex(work);			// 16進数チェック
					break;
				case NumericStyle.Integer :
					e.Handled = !IsDec(work,0);			// 10進数チェック
					break;
				default :
					break;
				}	// end of switch
			}	//	end of if
			return;
		}


		/// <summary>
		/// プレビュートンネリング文字入力イベント
		/// </summary>
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);
			// The typed text replaces the current selection, so validation sees exactly the text
			// that would result if the input were accepted.
			var txt = Text.Substring(0,SelectionStart) + e.Text + Text.Substring(SelectionStart + SelectionLength);
			if(string.IsNullOrEmpty(txt))
			{
				return;		// 許可するフォーマットなら引数e内で処理
			}
			switch(NumericStyle)
			{
			case NumericStyle.Float :	// 実数
				// Handled set to true cancels the keystroke, so invalid characters never reach
				// Text.
				e.Handled = !IsDec(txt,Decimal);		//  10進数チェック(小数点)
				break;
			case NumericStyle.HexNumber:
				e.Handled = !IsHex(txt);				//  16進数チェック
				break;
			case NumericStyle.Integer :
				e.Handled = !IsDec(txt,0);				//  10進数チェック
				break;
			default :
				break;
			}	//	end of switch
			return;
		}


		/// <summary>
		/// 文字列フォーマットチェック10進数
		/// </summary>
		/// <remarks>
		/// 仮入力状態であるかをチェックするので、
		/// 先頭に+及び-の一文字を入力する場合も有効とする。
		/// </remarks>
		private bool IsDec(string text,int dec)
		{
			if(text=="-" || text=="+")		//	+|-のみは仮入力状態なのでOK
			{
				return true;
			}
			// With dec 2 the pattern accepts "12", "12." and "12.34", and rejects "12.345" and
			// ".5". Accepting a trailing point lets the user type a fraction one character at a
			// time.
			var frmt = dec==0 ? @"\A[-+]?\d+\z" : @"\A[-+]?\d+\.?\d{0,"+dec.ToString()+"}\\z";
			var  result = System.Text.RegularExpressions.Regex.Match(text, frmt);
			return result.Success;
		}


		/// <summary>
		/// 文字列フォーマットチェック16進数
		/// </summary>
		private bool IsHex(string text)
		{
			// The pattern below needs at least one hex digit after the prefix, so a bare "0x" or
			// "0X" is allowed here so that typing can continue.
			if(text=="0" || text=="0x" || text=="0X")	//	0|0x|0X のみは仮入力状態なのでOK
			{
				return true;
			}
			var frmt = @"\A(0x|0X)?[0-9A-Fa-f]+\z";
			var  result = System.Text.RegularExpressions.Regex.Match(text, frmt);
			return result.Success;
		}
	}
	//================================================================================
}
