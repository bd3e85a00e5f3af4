/*
 * Builds six single-digit text boxes, each bound to one element of the view model's CodeDigits.
 * Focus moves to the next box once a digit is typed and back to the previous box on Backspace in
 * an empty box. Enter in any box runs GoForwardCommand. The view listens for CodeReset only while
 * it is loaded, and both loading and a reset put focus on the first digit.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Data;
using PritaVo.Core;

namespace PritaVo.Ui.Wpf;

public partial class CodeEntryView : Grid
{
	private readonly CodeEntryViewModel _viewModel;

	public CodeEntryView(CodeEntryViewModel viewModel)
	{
		_viewModel = viewModel;
		DataContext = viewModel;

		InitializeComponent();
		// Must follow InitializeComponent, because it fills DigitsContainer, which the XAML
		// defines.
		CreateTextBoxes();
		// The view model outlives this view, so its event is held only while the view is loaded.
		Loaded += OnLoaded;
		Unloaded += OnUnloaded;
	}

	private void CreateTextBoxes()
    {
		const int numberOfDigits = 6;

		for (int i = 0; i < numberOfDigits; i++)
		{
			var textBox = new SingleDigitTextBox();

			SetUpBinding(textBox, i);
			SetUpEnterKeyHandler(textBox);
			SetUpAutoFocus(textBox, i, numberOfDigits);
			AutomationProperties.SetAutomationId(textBox, $"CodeDigit{i}");

			DigitsContainer.Children.Add(textBox);

			if (PairingCode.ShouldVisuallySeparateDigitsAfterIndex(i))
			{
				// An empty Viewbox serves as a spacer after each index PairingCode marks, which
				// splits the code into visual groups.
				DigitsContainer.Children.Add(new Viewbox());
			}
		}
    }

    private static void SetUpBinding(TextBox textBox, int i)
	{
		// A path such as CodeDigits[2] binds to element 2. PropertyChanged writes each keystroke
		// to the view model at once rather than when focus is lost.
		var binding = new Binding($"{nameof(CodeEntryViewModel.CodeDigits)}[{i}]")
		{
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
		};
		textBox.SetBinding(TextBox.TextProperty, binding);
	}

	private void SetUpEnterKeyHandler(TextBox textBox)
	{
		textBox.KeyUp += (_, args) =>
		{
			if (args.Key == Key.Enter)
			{
				_viewModel.GoForwardCommand.Execute(null);
			}
		};
	}

	private static void SetUpAutoFocus(SingleDigitTextBox textBox, int index, int numberOfDigits)
	{
		// The first box has nothing before it, so it gets no Backspace handler; likewise the last
		// box gets no advance handler.
		if (index != 0)
		{
			textBox.PressingBackspace += (_, _) =>
			{
				if (textBox.Text == string.Empty)
				{
					textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
				}
			};
		}

		if (index != numberOfDigits - 1)
		{
			textBox.TextChanged += (_, _) =>
			{
				if (textBox.Text != string.Empty)
				{
					textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				}
			};
		}
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		_viewModel.CodeReset += OnCodeReset;
		FocusFirstDigit();
	}

	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
		_viewModel.CodeReset -= OnCodeReset;
	}

	private void OnCodeReset(object sender, EventArgs e)
	{
		FocusFirstDigit();
	}

	private void FocusFirstDigit()
	{
		// OfType skips the Viewbox spacers, so this reaches digit 0.
		DigitsContainer.Children.OfType<TextBox>().First().Focus();
	}
}
