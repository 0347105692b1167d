/*
 * A RangeBase spin control whose Value is changed by Up/Down (SmallChange) and PageUp/PageDown
 * (LargeChange) through class-level routed commands. The text box named PART_Text in its template
 * receives forwarded focus and screens typed characters against the Decimal digit limit. Pressing
 * Enter pushes the text box's Text binding to its source. Each command handler passes control to a
 * protected virtual method that changes Value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CyleMex.Controls
{
	/// <summary>
	/// 数値を対象にした RangeBase クラス
	/// </summary>
	public class NumericUpDown : RangeBase
	{
		/// <summary>
		/// 小数点以下桁数 依存関係プロパティ
		/// </summary>
		public static readonly DependencyProperty DecimalProperty
			= DependencyProperty.Register("Decimal", typeof(uint), typeof(NumericUpDown),
				new FrameworkPropertyMetadata((uint)15));

		/// <summary>
		/// コンストラク
		/// </summary>
		static NumericUpDown()
		{
			// The static constructor sets the default style key, binds each key to its command for
			// every instance, and registers the focus handler.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown),
				new FrameworkPropertyMetadata(typeof(NumericUpDown)));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown)
				, new CommandBinding(IncreaseSmall, OnIncreaseSmallCommand));
			CommandManager.RegisterClassInputBinding(typeof(NumericUpDown)
				, new InputBinding(IncreaseSmall, new KeyGesture(Key.Up)));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown)
				, new CommandBinding(DecreaseSmall, OnDecreaseSmallCommand));
			CommandManager.RegisterClassInputBinding(typeof(NumericUpDown)
				, new InputBinding(DecreaseSmall, new KeyGesture(Key.Down)));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown)
				, new CommandBinding(IncreaseLarge, OnIncreaseLargeCommand));
			CommandManager.RegisterClassInputBinding(typeof(NumericUpDown)
				, new InputBinding(IncreaseLarge, new KeyGesture(Key.PageUp)));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown)
				, new CommandBinding(DecreaseLarge, OnDecreaseLargeCommand));
			CommandManager.RegisterClassInputBinding(typeof(NumericUpDown)
				, new InputBinding(DecreaseLarge, new KeyGesture(Key.PageDown)));
			EventManager.RegisterClassHandler(typeof(NumericUpDown)
				, GotFocusEvent, new RoutedEventHandler(OnGotFocus));

			return;
		}


		/// <summary>
		/// マウスフォーカスを受け取った場合の制御
		/// </summary>
		private static void OnGotFocus(object sender, RoutedEventArgs e)
		{
			var nud = (NumericUpDown)sender;
			// Focus is forwarded only when the control itself received it, not one of its
			// children. tb is null until a template has been applied.
			if(!e.Handled && nud.tb != null)
			{
				if (e.OriginalSource == nud)
				{
					nud.tb.Focus();
					e.Handled = true;
				}
			}
			return;
		}


		/// <summary>
		/// The template's text box, set in OnApplyTemplate. It is null before the template is
		/// applied.
		/// </summary>
		private TextBox tb;

		[Category("Behavior")]
		[Bindable(true)]
		public uint Decimal
		{
			get { return (uint)GetValue(DecimalProperty); }
			set { SetValue(DecimalProperty, value); }
		}

		/// <summary>
		/// The arrow-key commands, bound to Key.Up and Key.Down. They move Value by SmallChange.
		/// </summary>
		public static readonly RoutedCommand IncreaseSmall = new RoutedCommand("IncreaseSmall", typeof(NumericUpDown));
		public static readonly RoutedCommand DecreaseSmall = new RoutedCommand("DecreaseSmall", typeof(NumericUpDown));
		/// <summary>
		/// The page-key commands, bound to PageUp and PageDown. They move Value by LargeChange.
		/// </summary>
		public static readonly RoutedCommand IncreaseLarge = new RoutedCommand("IncreaseLarge", typeof(NumericUpDown));
		public static readonly RoutedCommand DecreaseLarge = new RoutedCommand("DecreaseLarge", typeof(NumericUpDown));

		private static void OnDecreaseLargeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var nud = sender as NumericUpDown;
			if (nud != null)
			{
				nud.OnDecreaseLarge();
			}
			return;
		}


		private static void OnIncreaseLargeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var nud = sender as NumericUpDown;
			if (nud != null)
			{
				nud.OnIncreaseLarge();
			}
			return;
		}


		private static void OnDecreaseSmallCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var nud = sender as NumericUpDown;
			if(nud != null)
			{
				nud.OnDecreaseSmall();
			}
			return;
		}


		private static void OnIncreaseSmallCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var nud = sender as NumericUpDown;
			if (nud != null)
			{
				nud.OnIncreaseSmall();
			}
			return;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The handlers are attached to the template part, so the template must contain a
			// TextBox named PART_Text.
			tb = this.GetTemplateChild("PART_Text") as TextBox;
			tb.PreviewTextInput	+= new TextCompositionEventHandler(OnTextBoxPreviewTextInput);
			tb.KeyDown += new KeyEventHandler(Tb_KeyDown);
			return;
		}


		/// <summary>
		/// EnterキーでTextを更新する
		/// </summary>
		private void Tb_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key==Key.Return)
			{
				// Enter pushes the text box's Text binding to its source.
				tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}
			return;
		}


		/// <summary>
		/// TextBoxプレビュー文字入力イベント処理
		/// </summary>
		private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var txt = sender as TextBox;
			// The text that would result from the input: the typed text replaces the selection.
			var newText = txt.Text.Substring(0,txt.SelectionStart) + e.Text + txt.Text.Substring(txt.SelectionStart + txt.SelectionLength);
			if(string.IsNullOrEmpty(newText))			// センターラベルに変更する場合
			{
				txt.Text = "0";						// センターラベルは"0"にする
				return;
			}
			e.Handled = !IsDec(newText);				// 10進数チェック
			return;
		}


		/// <summary>
		/// 文字列フォーマットチェック10進数(Decimal部とInteger部共用)
		/// </summary>
		/// <param name="text">文字列</param>
		/// <returns>判定結果</returns>
		/// <remarks>
		/// 仮入力状態であるかをチェックするので、
		/// 先頭に+及び-の一文字を入力する場合も有効とする。
		/// </remarks>
		private bool IsDec(string text)
		{
			if(text=="-" || text=="+")		//	+|-のみは仮入力状態なのでOK
			{
				return true;
			}
			// Decimal defaults to 15. With Decimal 2, "9.99" passes and "9.999" fails. With
			// Decimal 0, only whole numbers pass.
			var frmt = Decimal==0 ?  @"\A[-+]?\d+\z"
					: @"\A[-+]?\d+\.?\d{0," + Decimal.ToString() + "}\\z";
			var  result = System.Text.RegularExpressions.Regex.Match(text, frmt);
			return result.Success;
		}
		//---------------------------------------------------------
		// Protect Method
		//---------------------------------------------------------
		protected virtual void OnIncreaseSmall()
		{
			// RangeBase coerces Value into Minimum to Maximum. For example, with Maximum 10, Value
			// 9.5 and SmallChange 1, the result is 10.
			Value += SmallChange;
			return;
		}

		protected virtual void OnDecreaseSmall()
		{
			// The clamp is explicit here. For example, with Minimum 0, Value 0.5 and SmallChange
			// 1, the result is Max(0, -0.5), which is 0.
			Value = Math.Max(Minimum, Math.Min(Maximum, Value - SmallChange));
			return;
		}

		protected virtual void OnIncreaseLarge()
		{
			Value += LargeChange;
			return;
		}

		protected virtual void OnDecreaseLarge()
		{
			Value = Math.Max(Minimum, Math.Min(Maximum, Value - LargeChange));
			return;
		}
	}
	//================================================================================
}
