/*
 * Records which ends of an axis carry an endstop, both as the two flags hasMin and hasMax and as
 * one EndstopsType value; the constructor and the EndstopsType setter each set all three so that
 * they agree.
 */
using S3GLib.Enum;

namespace S3GLib.Machine
{
    /// <summary>
    /// Describes which endstops an axis has.
    /// </summary>
    public class Endstops
    {
        /// <summary>
        /// Public and directly writable. Writing a flag here does not update mType; only the
        /// constructor and the EndstopsType setter keep flags and type in step.
        /// </summary>
        public bool hasMin;
        public bool hasMax;
        private EndstopsType mType;

        /// <summary>
        /// Maps the flag pair to a type: (true, true) gives BOTH, (true, false) MIN, (false, true)
        /// MAX and (false, false) NONE.
        /// </summary>
        public Endstops(bool hasMin, bool hasMax)
        {
            this.hasMin = hasMin;
            this.hasMax = hasMax;
            if (hasMin)
            {
                if (hasMax)
                {
                    this.mType = EndstopsType.BOTH;
                    return;
                }
                this.mType = EndstopsType.MIN;
                return;
            }
            if (hasMax)
            {
                this.mType = EndstopsType.MAX;
                return;
            }
            this.mType = EndstopsType.NONE;
        }

        public EndstopsType EndstopsType
        {
            get { return this.mType; }
            set
            {
                switch (value)
                {
                    case EndstopsType.NONE:
                        this.hasMin = false;
                        this.hasMax = false;
                        break;
                    case EndstopsType.MIN:
                        this.hasMin = true;
                        this.hasMax = false;
                        break;
                    case EndstopsType.MAX:
                        this.hasMin = false;
                        this.hasMax = true;
                        break;
                    case EndstopsType.BOTH:
                        this.hasMin = true;
                        this.hasMax = true;
                        break;
                    // A value outside the four known cases returns here and skips the assignment
                    // below, so the flags and the stored type stay as they were.
                    default:
                        return;
                }
                this.mType = value;
            }
        }
    }
}
