/*
 * A ComboBox whose editable text box accepts only decimal input with up to 15 fractional digits.
 * When Enter is pressed, the Text binding is pushed to its source. The template's text box is
 * found in OnApplyTemplate, and every typed character is screened there before it reaches the
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyleMex.Controls
{
	/// <summary>
	/// 数値のコンボボックス
	/// </summary>
	public class NumericComboBox : ComboBox
	{
		/// <summary>
		/// Enterキーの場合ソースの値を書き換える
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if(e.Key==Key.Return)
			{
				// The Text binding is pushed to its source only when Enter is pressed.
				this.GetBindingExpression(TextProperty).UpdateSource();
			}
			return;
		}


		private TextBox editableTextBox;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NumericComboBox()
		{

			return;
		}

		/// <summary>
		/// テンプルト適用後処理
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The handler can only be attached once the template has been applied, because
			// PART_EditableTextBox exists only after that point.
			editableTextBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
			editableTextBox.PreviewTextInput += new TextCompositionEventHandler(OnTextBoxPreviewTextInput);
			return;
		}


		/// <summary>
		/// TextBoxプレビュー文字入力イベント処理
		/// </summary>
		private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var txt = sender as TextBox;
			var newText = txt.Text.Substring(0,txt.SelectionStart) + e.Text + txt.Text.Substring(txt.SelectionStart + txt.SelectionLength);
			if(string.IsNullOrEmpty(newText))			// センターラベルに変更する場合
			{
				txt.Text = "0";						// センターラベルは"0"にする
				return;
			}
			// The rule is the same as NumericBox's decimal check, fixed at 15 fractional digits.
			// For example, "3.14" passes and "3.1.4" fails.
			e.Handled = !IsDec(newText,15);			// 10進数チェック
			return;
		}


		/// <summary>
		/// 文字列フォーマットチェック10進数(Decimal部とInteger部共用)
		/// </summary>
		/// <param name="text">文字列</param>
		/// <param name="dec">小数部</param>
		/// <returns>判定結果</returns>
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
			var frmt = dec==0 ? @"\A[-+]?\d+\z" : @"\A[-+]?\d+\.?\d{0,"+dec.ToString()+"}\\z";
			var  result = System.Text.RegularExpressions.Regex.Match(text, frmt);
			return result.Success;
		}
	}
}
