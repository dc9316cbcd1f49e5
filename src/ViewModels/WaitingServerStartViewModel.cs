/*
 * Drives a waiting dialog while a game server starts. A background thread pings GameIp up to 60
 * times, then counts down waitSecond seconds, reports true through the callback and dismisses the
 * dialog on the UI thread. If no ping succeeds, it reports false and dismisses the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SukiUI.Dialogs;
using System;
using System.Threading;
using Avalonia.Threading;

namespace DreadHunger.ViewModels
{
    public partial class WaitingServerStartViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _title;
        [ObservableProperty]
        private string _content;

        private Action<bool> _onCompleted;

        private ISukiDialog _sukiDialog;
        public WaitingServerStartViewModel(ISukiDialog sukiDialog, string GameIp, int waitSecond, Action<bool> onCompleted)
        {
            _onCompleted = onCompleted;
            new Thread(new ThreadStart(() =>
            {
                // Each attempt sleeps 500 ms and then waits up to 500 ms for a reply, so the loop
                // lasts roughly 30 to 60 seconds.
                for (var i = 1; i <= 60; i++)
                {
                    Title = "服务器启动中 "+i+"秒";
                    var ping = new System.Net.NetworkInformation.Ping();
                    // Ping exceptions are swallowed, so a failed send simply moves on to the next
                    // attempt.
                    try
                    {
                        Thread.Sleep(500);
                        var reply = ping.Send(GameIp, 500);
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            Title = "服务器启动成功";
                            // For example, a waitSecond of 3 shows 3, 2 and 1 over about three
                            // seconds, while zero or less skips the countdown.
                            for (var j = waitSecond; j > 0; j--)
                            {
                                Content = " 程序启动中 剩余："+j+"秒";
                                Thread.Sleep(1000);
                            }

                            // The callback runs on this background thread, before the dismissal is
                            // queued.
                            _onCompleted.Invoke(true);

                            Dispatcher.UIThread.InvokeAsync(delegate
                            {
                                sukiDialog.Dismiss();
                            });
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                _onCompleted.Invoke(false);
                Dispatcher.UIThread.InvokeAsync(delegate
                {
                    sukiDialog.Dismiss();
                });
            }))
            { IsBackground = true }.Start();
        }
    }
}
