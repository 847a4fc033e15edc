/*
 * Shows the network state on the home screen by pinging the host of Global.ServerUrl every 10
 * seconds on a worker thread. Ping records whether the host answered and the round-trip time, then
 * on the UI thread merges that with HasNet, recomputes Status through ToStatus, redraws the label
 * and raises StatusChanged only when the result differs from the cached status field. ShowStatus
 * draws the field, not the Status property, so the field must be updated before ShowStatus runs.
 */
using Selvania.Common;
using Selvania.Interfaces;
using System;
using System.Net.NetworkInformation;
using System.Windows.Controls;

namespace MelveLor.View.Home
{
    /// <summary>
    /// Network.xaml 的交互逻辑：网络状态（定时 ping 业务服务器）
    /// </summary>
    public sealed partial class Network : UserControl, INetwork
    {
        /// <summary>
        /// 超过该往返时间（毫秒）视为网络较慢
        /// </summary>
        public const long SlowRoundtripTime = 300;

        /// <summary>
        /// Last status shown. It starts at 1, so the label reads good until the first ping, and
        /// StatusChanged fires only when a ping moves away from this value.
        /// </summary>
        private int status = 1;

        public Network()
        {
            InitializeComponent();
            this.ShowStatus();
            TimerHelper.SetInterval(() => ThreadHelper.QueueUserWorkItem(this.Ping), TimeSpan.FromSeconds(10));
        }

        public Action<int> StatusChanged { get; set; }

        public bool HasNet { get; set; } = true;

        public long RoundtripTime { get; set; }

        /// <summary>
        /// -1 连不上服务器，0 较慢，1 良好（由 HasNet 与 RoundtripTime 得出，主窗口在请求失败时置 HasNet 为 false）
        /// </summary>
        public int Status
        {
            get { return ToStatus(this.HasNet, this.RoundtripTime); }
        }

        /// <summary>
        /// ping 业务服务器（可在任意线程调用）；状态变化时在界面线程上回调 StatusChanged
        /// </summary>
        public void Ping()
        {
            bool reached = false;
            // Stays long.MaxValue when the ping fails; reached is then false, so ToStatus returns
            // -1 whatever this time is.
            long time = long.MaxValue;
            try
            {
                var host = new Uri(Global.ServerUrl).Host;
                using (var ping = new System.Net.NetworkInformation.Ping())
                {
                    // Waits at most 3000 ms. A host that does not answer gives a non-success
                    // reply, which leaves reached false.
                    var reply = ping.Send(host, 3000);
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        reached = true;
                        time = reply.RoundtripTime;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Info("ping 服务器失败：" + ex.Message);
            }

            DispatcherHelper.Invoke(() =>
            {
                // 在线时请求失败（主窗口置 HasNet 为 false）后 ping 通也不算恢复，等到请求再次成功（Global.HasNet）
                this.HasNet = reached && (this.HasNet || Global.HasNet || Global.IsOffline);
                this.RoundtripTime = time;
                var next = this.Status;
                var changed = next != this.status;
                this.status = next;
                this.ShowStatus();
                // A ping that repeats the cached status raises nothing, so subscribers see only
                // transitions.
                if (changed) this.StatusChanged?.Invoke(next);
            });
        }

        /// <summary>
        /// 由 ping 结果得出状态
        /// </summary>
        public static int ToStatus(bool reached, long roundtripTime)
        {
            if (!reached) return -1;
            // The test is strictly greater: 300 ms gives 1 (good), 301 ms gives 0 (slow).
            return roundtripTime > SlowRoundtripTime ? 0 : 1;
        }

        private void ShowStatus()
        {
            switch (this.status)
            {
                case -1: this.text.Text = "网络：断开"; break;
                case 0: this.text.Text = "网络：较慢"; break;
                default: this.text.Text = "网络：良好"; break;
            }
        }
    }
}
