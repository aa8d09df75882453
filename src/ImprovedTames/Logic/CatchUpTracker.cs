namespace ImprovedTames.Logic
{
    internal struct CatchUpSettings
    {
        public readonly float CatchUpDistance;
        public readonly float StuckDistance;
        public readonly float StuckSeconds;

        public CatchUpSettings(float catchUpDistance, float stuckDistance, float stuckSeconds)
        {
            CatchUpDistance = catchUpDistance;
            StuckDistance = stuckDistance;
            StuckSeconds = stuckSeconds;
        }
    }

    /// <summary>
    /// Decides when one following tame should be teleported to its player: when it is too far
    /// behind, or beyond the stuck distance without moving for the stuck time.
    /// </summary>
    internal class CatchUpTracker
    {
        private const float Progress = 1f;

        private float _pausedUntil = float.MinValue;
        private bool _watching;
        private float _since;
        private float _x;
        private float _y;
        private float _z;

        /// <summary>
        /// Returns true when the tame should be teleported now.
        /// </summary>
        public bool Update(float now, float distance, float x, float y, float z, CatchUpSettings settings)
        {
            if (now < _pausedUntil)
            {
                return false;
            }

            if (distance > settings.CatchUpDistance)
            {
                return true;
            }

            if (distance <= settings.StuckDistance)
            {
                Reset();

                return false;
            }

            float dx = x - _x;
            float dy = y - _y;
            float dz = z - _z;
            if (!_watching || dx * dx + dy * dy + dz * dz > Progress * Progress)
            {
                _watching = true;
                _since = now;
                _x = x;
                _y = y;
                _z = z;

                return false;
            }

            return now - _since >= settings.StuckSeconds;
        }

        public void Reset()
        {
            _watching = false;
        }

        public void Pause(float now, float seconds)
        {
            _pausedUntil = now + seconds;
        }
    }
}
