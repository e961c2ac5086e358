namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Life cycle of a component implementation, driven by the component framework.
    /// </summary>
    public interface IComponentImpl
    {
        void OnInit(object initData);
        void OnReinit(object initData);
        void OnRegister();
        void OnDispose();
        void OnRelease();
    }

    /// <summary>
    /// How the implementation instances of a component are obtained.
    /// </summary>
    public enum InstanceCreationStrategyType
    {
        Singleton,
        NonShared
    }

    /// <summary>
    /// Where a component instance runs.
    /// </summary>
    public enum ComponentInstanceType
    {
        Local
    }
}
