namespace DreadHunger.ViewModels
{
    /// <summary>
    /// One map chip of the free-server form: its Chinese name, the map id sent to the server, and
    /// whether it is the chosen one.
    /// </summary>
    public class FreeMapList
    {
        public FreeMapList(string mapName, string map, bool isChecked)
        {
            MapName = mapName;
            Map = map;
            IsChecked = isChecked;
        }

        public string MapName { get; set; }
        public string Map { get; set; }
        public bool IsChecked { get; set; }
    }
}
