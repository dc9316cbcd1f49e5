/*
 * Shows the chat and, the first time the control loads, starts a background loop that polls
 * HttpService every five seconds for messages newer than the last one in the view model's
 * MessagesList. New messages are appended on the UI thread, and the view stays scrolled to the
 * bottom when it already was. IsFlushMessage keeps a repeated Loaded event from starting a second
 * loop. A pending SystemReply is merged into the next batch, forces a scroll to the end, and is
 * then cleared.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using SukiUI.Controls;

namespace DreadHunger;

/// <summary>
///     ChatView
/// </summary>
public partial class ChatView : UserControl
{
    public bool IsFlushMessage { get; set; }

    public ChatView()
    {
        IsFlushMessage = false;
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // 스크롤을 가장 아래로 이동합니다.
        Dispatcher.UIThread.InvokeAsync(() => { ChatScrollViewer.ScrollToEnd(); });

        // 자식 컨트롤이 로드되었을 때 초기화 로직을 수행합니다.
        if (IsFlushMessage == false && DataContext is ChatViewModel viewModel)
        {
            IsFlushMessage = true;
            var loadingThread = new Thread(() =>
            {
                while (true)
                {
                    // The cursor is 0 while no message is shown; otherwise it is the last
                    // message's Id, so with a last Id of 42 the request passes 42.
                    var afterId = 0;
                    var last = viewModel.MessagesList.LastOrDefault();
                    if (last != null)
                    {
                        afterId = last.Id;
                    }

                    if (HttpService.GetMessageList(afterId,
                        out var resultList))
                    {
                        if (viewModel.SystemReply != null)
                        {
                            // Sorting by Id places the system reply among the fetched messages in
                            // Id order instead of at the end.
                            resultList.Add(viewModel.SystemReply);
                            resultList = new List<MessageInfo>(resultList.OrderBy(x => x.Id));
                        }

                        if (resultList.Count > 0)
                        {
                            foreach (var item in resultList)
                            {
                                var message = new MessageViewModel(item, viewModel);
                                // Invoke waits for each add, so messages reach MessagesList in the
                                // sorted order.
                                Dispatcher.UIThread.Invoke(() => viewModel.MessagesList.Add(message));
                            }
                        }
                    }

                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        if (viewModel.SystemReply != null)
                        {
                            ChatScrollViewer.ScrollToEnd();
                            // Cleared so the next poll does not add the same reply again.
                            viewModel.SystemReply = null;
                        }

                        // This scrolls only when the view already sits exactly at the bottom, so a
                        // reader looking at older messages is not pulled down.
                        if (ChatScrollViewer.Offset.Y + ChatScrollViewer.Viewport.Height ==
                            ChatScrollViewer.Extent.Height)
                        {
                            ChatScrollViewer.ScrollToEnd();
                        }
                    });

                    Thread.Sleep(5000);
                }
            }) { IsBackground = true };
            loadingThread.Start();
        }
    }
}
