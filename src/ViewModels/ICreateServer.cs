namespace DreadHunger.ViewModels
{
    /// <summary>
    /// What the 创建服务器 page shows below its banner: the settings form or the server control panel.
    /// </summary>
    public interface ICreateServer
    {
    }
}
