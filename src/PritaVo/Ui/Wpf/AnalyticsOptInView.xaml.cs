/*
 * Grid view that receives its view model and uses it as DataContext.
 */
using System.Windows.Controls;

namespace PritaVo.Ui.Wpf;

public partial class AnalyticsOptInView : Grid
{
	public AnalyticsOptInView(AnalyticsOptInViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
