/*
 * Shows one printer's settings as a layer over the main window through IAppMain. The controller
 * closes the layer on cancel, and on save it closes the layer and then raises Saved.
 */
using System;
using System.Windows.Controls;

using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.WPF.Controls;
using MelveLor.ViewModel.Print;
using MelveLor.ViewModel.Operation;
using Message = System.Windows.Forms.MessageBox;

namespace MelveLor.View.Print
{
	public sealed partial class PrinterSettingDetail : UserControl
	{
		public PrinterSettingDetail(PrinterConfig printer)
		{
			InitializeComponent();

			var controller = new PrinterSettingDetailController(printer)
			{
				Closed = Close,
				Saved = () =>
				{
					Close();
					Saved?.Invoke();
				},
			};
			controller.Attach<PrinterSettingDetail>(this);
		}

		public void Show()
		{
			Global.Ioc<IAppMain>().AddLay(this);
		}

		public void Close()
		{
			Global.Ioc<IAppMain>().RemoveLay(this);
		}

		/// <summary>
		/// Optional; called after the layer is removed, and only when the controller reports a
		/// save.
		/// </summary>
		public Action Saved { get; set; }
	}
}
