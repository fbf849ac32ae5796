/*
 * Print progress as completion, elapsed time and time left. Each nullable property stores null as
 * 0, so reads always return a number.
 */
namespace MileRia.Connection
{
    public class Progress
    {
        private float _completion;
        private float _printTime;
        private float _printTimeLeft;


        public float? completion
        {
            get => this._completion;
            set => this._completion = value ?? default(float);
        }

        public float? printTime
        {
            get => this._printTime;
            set => this._printTime = value ?? default(float);
        }

        public float? printTimeLeft
        {
            get => this._printTimeLeft;
            set => this._printTimeLeft = value ?? default(float);
        }
    }
}
