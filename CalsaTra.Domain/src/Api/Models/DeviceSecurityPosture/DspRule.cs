namespace CalsaTra.Domain.Api.Models.DeviceSecurityPosture
{
    /// <summary>
    /// A posture rule; its Identifier selects the checker that answers it.
    /// </summary>
    public class DspRule
    {
        public string Identifier { get; set; }

        public override bool Equals(object obj)
        {
            return obj is DspRule other && GetType() == other.GetType() && Identifier == other.Identifier;
        }

        public override int GetHashCode()
        {
            return Identifier?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// A rule about a file system path.
    /// </summary>
    public class StringCriteriaDspRule : DspRule
    {
        public string Path { get; set; }

        public override bool Equals(object obj)
        {
            return obj is StringCriteriaDspRule other && base.Equals(obj) && Path == other.Path;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (Path?.GetHashCode() ?? 0);
        }
    }
}
