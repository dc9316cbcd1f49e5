/*
 * Pairs a mode's ModeInfo with a list-entry number and a checked flag, and lets the entry raise a
 * notice about its mode. The ShowModePrompt command queues an info toast with the mode's
 * ModePrompt text only when IsPrompt is 1 and the entry is checked. ModeInfoDictionary maps string
 * keys to ModeInfo records.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Toasts;

namespace DreadHunger.Models
{
    public partial class ModeListInfo
    {
        /// <summary>
        /// Supplied by the constructor and used only to queue the prompt toast.
        /// </summary>
        private ISukiToastManager _sukiToastManager;
        public ModeListInfo(ISukiToastManager sukiToastManager)
        {
            _sukiToastManager = sukiToastManager;
        }

        /// <summary>
        /// 模式编号
        /// </summary>
        public string? ModeNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 项目
        /// </summary>
        public ModeInfo? ModeItem
        {
            get;
            set;
        }

        public bool IsChecked
        {
            get;
            set;
        }

        /// <summary>
        /// The toolkit's source generator exposes this method as a ShowModePromptCommand property
        /// for bindings.
        /// </summary>
        [RelayCommand]
        public void ShowModePrompt()
        {
            // ModeItem is read without a null check, so it must be assigned before the command
            // runs.
            if (ModeItem.IsPrompt != 1)
                return;

            // An unchecked entry stays silent even when its mode asks for a prompt.
            if (!IsChecked)
                return;

            _sukiToastManager.CreateSimpleInfoToast()
                .WithTitle("通知")
                .WithContent(ModeItem.ModePrompt)
                .Queue();
        }
    }

    public class ModeInfo
    {
        public string? Mode { get; set; }
        public string? ModeName { get; set; }
        public List<int>? PlayType { get; set; }  //模式包含的类型  Car/Driver/Train/Speedboat/Spacecraft
        public string? ModeIntroduce { get; set; }
        /// <summary>
        /// 0 需要兑换码
        /// 1 免费
        /// </summary>
        public int ModeIsFree { get; set; }
        /// <summary>
        /// 0 未使用mod
        /// 1 使用mod
        /// </summary>
        public int IsNeedMod { get; set; }
        /// <summary>
        /// mod名称
        /// </summary>
        public string? ModName { get; set; }
        /// <summary>
        /// 0 不需要提示
        /// 1 需要提示
        /// </summary>
        public int IsPrompt { get; set; }
        /// <summary>
        /// 提示内容
        /// </summary>
        public string? ModePrompt { get; set; }
    }

    public class ModeInfoDictionary : Dictionary<string, ModeInfo>
    {
    }
}
