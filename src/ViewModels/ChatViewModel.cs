using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.Views;
using Material.Icons;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace DreadHunger.ViewModels
{
    public partial class ChatViewModel : DemoPageBase
    {
        [ObservableProperty]
        public partial ObservableCollection<MessageViewModel> MessagesList { get; set; } = [];
        [ObservableProperty]
        public partial string NickName { get; set; }

        [ObservableProperty]
        public partial string Input { get; set; }

        public ConfigManager _configManager;
        public ISukiToastManager _sukiToastManager;
        public ISukiDialogManager _sukiDialogManager;
        [ObservableProperty]
        public partial bool IsSending { get; set; } = false;
        public MessageInfo SystemReply { get; set; }

        public ChatViewModel(ConfigManager configManager, ISukiToastManager sukiToastManager, ISukiDialogManager sukiDialogManager) : base("聊天系统", MaterialIconKind.ChatQuestionOutline, "公屏 带控制台功能 更多功能开发中", 10)
        {
            // A blank saved nickname leaves NickName null, so the first send opens the nickname
            // dialog instead of posting.
            if(!string.IsNullOrWhiteSpace(configManager.GetConfig().Nickname))
            {
                NickName = configManager.GetConfig().Nickname;
            }
            _sukiToastManager = sukiToastManager;
            _configManager = configManager;
            _sukiDialogManager = sukiDialogManager;
        }
        /// <summary>
        /// Fire-and-forget overload: the result is discarded, and the background thread does not
        /// keep the process alive on exit.
        /// </summary>
        public static void SendMessage(string content,string nickname,string player)
        {
            Thread thread = new(() =>
            {
                HttpService.SendMessage(new Message { Nickname = nickname, Player = player, Content = content }, out _);
            })
            {
                IsBackground = true
            };
            thread.Start();
        }
        [RelayCommand]
        public void SendMessage()
        {
            // Set before the worker starts and cleared on both branches below.
            IsSending = true;
            Thread thread = new(() =>
            {
                // Without a nickname no request is made and Input is kept, so the text can be sent
                // after a name is set.
                if (!string.IsNullOrWhiteSpace(NickName))
                {
                    if (HttpService.SendMessage(new Message
                    {
                        Nickname = NickName,
                        Player = _configManager.GetConfig().CardInfo == null ? null : _configManager.GetConfig().CardInfo!.Card,
                        Content = Input,

                    }, out Response response))
                    {
                        // Code 0 means accepted: the input box is cleared and Message may carry a
                        // structured system reply. Any other code shows Message as a toast.
                        if (response.Code == 0)
                        {
                            Input = null;
                            // An empty reply leaves SystemReply at its previous value.
                            if (!string.IsNullOrWhiteSpace(response.Message))
                            {
                                try
                                {
                                    // Uses the MessageInfoContext type info, with case-insensitive
                                    // matching of JSON property names.
                                    JsonSerializerOptions jsonSerializerOptions = new()
                                    {
                                        TypeInfoResolver = MessageInfoContext.Default,
                                        PropertyNameCaseInsensitive = true
                                    };
                                    SystemReply = JsonSerializer.Deserialize(response.Message, typeof(MessageInfo), jsonSerializerOptions) as MessageInfo;
                                }
                                catch (Exception)
                                {
                                    // A reply that is not valid MessageInfo JSON clears
                                    // SystemReply rather than failing the send.
                                    SystemReply = null;
                                }
                            }
                        }
                        else
                        {
                            // Toasts are posted to the UI thread because this code runs on the
                            // worker thread.
                            _ = Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                _sukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(response.Message).Queue();
                            });
                        }
                    }
                    IsSending = false;
                }
                else
                {
                    // SetNickname only queues the dialog, so IsSending is reset before the user
                    // picks a name.
                    SetNickname();
                    IsSending = false;
                }
            })
            {
                IsBackground = true
            };
            thread.Start();
        }
        [RelayCommand]
        public void SetNickname()
        {
            // Posted to the UI thread so this can be called from the send worker.
            _ = Dispatcher.UIThread.InvokeAsync(() =>
            {
                _sukiDialogManager.CreateDialog()
                .WithViewModel(x => new SetNicknameViewModel(x, new Action<bool, string>((bool a, string b) =>
                {
                    // The flag picks the meaning of the string: on success it is the new nickname,
                    // otherwise a message to show.
                    if (a)
                    {
                        _ = Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _sukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("设置成功").Queue();
                        });
                        NickName = b;
                        _configManager.GetConfig().Nickname = b;
                        // The in-memory nickname and the file are both updated, and the file holds
                        // the EncryptString form of the name.
                        File.WriteAllText(_configManager.GetConfig().NicknameFile, b.EncryptString());
                    }
                    else
                    {
                        _ = Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _sukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(b).Queue();
                        });
                    }
                })))
                .Dismiss().ByClickingBackground()
                .TryShow();
            });
        }
    }
}
