/*
 * Holds a printer snapshot as nested plain members: a state text, temperatures for two tools and
 * the bed, progress and the job state. Each actual temperature is a nullable property over a plain
 * float, so a null write is stored as 0 and reads never yield null. The two tool classes and the
 * bed class repeat the same shape.
 */
using Newtonsoft.Json;

namespace MileRia.Connection
{
    public class PrinterState
    {
        public State state;

        public Temperature temperature;
        public Progress progress;

        public JobState jobState;

        public class State
        {
            public string text { get; set; }
        }
        public class Temperature
        {
            public Tool0 tool0;
            public Tool1 tool1;
            public Bed bed;

            public class Tool0
            {
                /// <summary>
                /// Backing value for actual; 0 until something is written.
                /// </summary>
                private float _actual;


                /// <summary>
                /// A null write stores 0, so the getter always returns a number: writing null and
                /// then reading gives 0.
                /// </summary>
                public float? actual
                {
                    get => this._actual;
                    set => this._actual = value ?? default(float);
                }

                public float? offset
                {
                    set
                    {
                        if (!value.HasValue)
                            this.offset = 0;
                    }
                }

                public float? target
                {
                    set
                    {
                        if (!value.HasValue)
                            this.target = 0;
                    }
                }

            }
            public class Tool1
            {
                private float _actual;


                /// <summary>
                /// Same null-to-0 rule as the first tool's actual reading.
                /// </summary>
                public float? actual
                {
                    get => this._actual;
                    set => this._actual = value ?? default(float);
                }

                public float? offset
                {
                    set
                    {
                        if (!value.HasValue)
                            this.offset = 0;
                    }
                }

                public float? target
                {
                    set
                    {
                        if (!value.HasValue)
                            this.target = 0;
                    }
                }

            }
            public class Bed
            {
                private float _actual;


                /// <summary>
                /// Same null-to-0 rule as the tool readings.
                /// </summary>
                public float? actual
                {
                    get => this._actual;
                    set => this._actual = value ?? default(float);
                }

                public float? offset
                {
                    set
                    {
                        if (!value.HasValue)
                            this.offset = 0;
                    }
                }

                public float? target
                {
                    set
                    {
                        if (!value.HasValue)
                            this.target = 0;
                    }
                }

            }
        }
    }
}
