/*
 * Confirmation dialog whose Title, Text, ConfirmText, CancelText and ShowCancel all forward to a
 * ConfirmController, so the controller is the one place that state is held. The Confirmed and
 * Canceled actions are stored on the control, and Show and Close pass it to AddLay and RemoveLay
 * of the IAppMain resolved through Global.Ioc.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// Confirm.xaml 的交互逻辑
    /// </summary>
    public sealed partial class Confirm : UserControl, IConfirm
    {
        private ConfirmController controller;
        public Confirm()
        {
            InitializeComponent();
            controller = new ConfirmController();
            controller.Attach<Confirm>(this);
        }

        public string Title {
            get { return controller.Title; }
            set { controller.Title = value; }
        }

        public string Text {
            get { return controller.Text; }
            set { controller.Text = value; }
        }

        public string ConfirmText {
            get { return controller.ConfirmText; }
            set { controller.ConfirmText = value; }
        }

        public string CancelText {

            get { return controller.CancelText; }
            set { controller.CancelText = value; }
        }

        public bool ShowCancel {

            // The controller's value decides whether the cancel choice is offered; setting it here
            // only writes through.
            get { return controller.ShowCancel; }
            set { controller.ShowCancel = value; }
        }

        public Action Confirmed { get; set; }

        public Action Canceled { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }
    }
}
