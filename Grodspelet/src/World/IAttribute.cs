namespace Grodspelet.World
{
    /// <summary>
    /// A part built by name from a settings group: Setup reads the settings, Init starts it.
    /// </summary>
    public interface IAttribute
    {
        void Setup(EasyConfig.SettingsGroup sg);
        void Init();
        IAttribute CloneDeep();
    }
}
