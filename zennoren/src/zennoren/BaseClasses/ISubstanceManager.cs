namespace zennoren.BaseClasses
{
    /// <summary>
    /// The factory's container of the substances used in the model.
    /// </summary>
    public interface ISubstanceManager : telrara.Objects.IObject
    {
    }
}
