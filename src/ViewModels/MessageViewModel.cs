/*
 * Turns one MessageInfo into a chat bubble model that shows the message as plain text, a link, or
 * an image link whose bitmap becomes the bubble background. The constructor does all the
 * classification once, using UtilityTools to find links and HttpService to fetch images. Widths
 * come from the configured window width of the owning ChatViewModel. The two commands later open
 * the stored Link through UrlService.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using Avalonia.Threading;

namespace DreadHunger.ViewModels
{
    public partial class MessageViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _nickname;
        
        [ObservableProperty]
        private string _Content;

        [ObservableProperty]
        private double _minWidth;

        [ObservableProperty]
        private double _maxWidth;
        
        [ObservableProperty]
        private double _minHeight;

        [ObservableProperty]
        private ImageBrush _background;

        [ObservableProperty]
        private bool _isText;

        [ObservableProperty]
        private bool _isLink;

        [ObservableProperty]
        private string _link;

        [ObservableProperty]
        private bool _isImage;

        [ObservableProperty]
        private string _time;
        
        public int Id 
        { get; set; }

        private ChatViewModel _viewModel;
        
        public MessageViewModel(MessageInfo message, ChatViewModel viewModel)
        {
            Time = message.DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The bubble can be at most half the configured window width, so a width of 800 gives
            // 400.
            MaxWidth = viewModel._configManager.GetConfig().Theme.WindowWidth / 2d;
            Id = message.Id;
            _viewModel = viewModel;
            Nickname = message.Nickname;
            
            if (UtilityTools.IsLink(message.Message, out List<string> links, out string content))
            {
                // Each link overwrites Link and the flags, so the last link in the message decides
                // what is stored.
                foreach (var link in links)
                {
                    if (UtilityTools.IsPossibleImageUrl(link))
                    {
                        // On a successful fetch, Content is not assigned, so only the image is
                        // shown, not any text around the link.
                        if (HttpService.GetBitmapByUrl(link, out Bitmap bitmap))
                        {
                            IsImage = true;
                            Link = link;
                            IsLink = true;
                            MinWidth = MaxWidth;
                            // The height keeps the bitmap's aspect ratio at full width: with
                            // MaxWidth 400, an 800x600 bitmap gives 300.
                            MinHeight = MaxWidth / bitmap.Size.Width * bitmap.Size.Height;
                            // The brush is posted to Avalonia's UI thread, so Background may be
                            // set after the constructor returns.
                            Dispatcher.UIThread.InvokeAsync((() =>
                            {
                                Background = new ImageBrush(bitmap)
                                {
                                    Stretch = Stretch.Fill
                                };
                            }));
                        }
                        else
                        {
                            // If the image can't be fetched, the message falls back to an ordinary
                            // link with its text content.
                            Link = link;
                            IsLink = true;
                            Content = content;
                        }
                    }
                    else
                    {
                        Link = link;
                        IsLink = true;
                        Content = content;
                    }
                }
            }
            else
            {
                // With no link found, the raw message text is shown unchanged.
                IsText = true;
                Content = message.Message;
            }
        }
        
        [RelayCommand]
        public void OpenLink()
        {
            UrlService.OpenUrl(Link);
        }

        [RelayCommand]
        public void OpenPicture()
        {
            // A plain-text message has no Link, so this guard makes the command do nothing for it.
            if (IsLink && !string.IsNullOrWhiteSpace(Link))
            {
                UrlService.OpenUrl(Link);
            }
        }
    }
}
