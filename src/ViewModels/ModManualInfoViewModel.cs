using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Toasts;
using System;
using System.IO;

namespace DreadHunger.ViewModels
{
    /// <summary>
    /// One pak in the local mod window. Closing the entry removes the pak and its sig.
    /// </summary>
    public partial class ModManualInfoViewModel : ObservableObject
    {
        private readonly ModManualManageWindowViewModel _owner;

        public string PakPath { get; }

        [ObservableProperty]
        private double _width;
        [ObservableProperty]
        private bool _isClosable;
        [ObservableProperty]
        private string _message;

        public ModManualInfoViewModel(ModManualManageWindowViewModel owner, string pakPath, bool isClosable, double width)
        {
            _owner = owner;
            PakPath = pakPath;
            IsClosable = isClosable;
            Width = width;
            Message = Path.GetFileNameWithoutExtension(pakPath);
        }

        [RelayCommand]
        public void Delete(ModManualInfoViewModel modManualInfoViewModel)
        {
            try
            {
                File.Delete(modManualInfoViewModel.PakPath);
                File.Delete(Path.ChangeExtension(modManualInfoViewModel.PakPath, ".sig"));
                _owner.ModList.Remove(modManualInfoViewModel);
                _owner.ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modManualInfoViewModel.Message + "删除成功").Queue();
            }
            catch (Exception)
            {
                _owner.ToastManager.CreateSimpleInfoToast().WithTitle("请先关闭游戏").WithContent(modManualInfoViewModel.Message + "删除失败").Queue();
            }
        }
    }
}
