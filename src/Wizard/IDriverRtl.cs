namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// A control that lays itself out right to left when IsRtl is set.
    /// </summary>
    public interface IDriverRtl
    {
        bool IsRtl { get; set; }
    }
}
