using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A competitor's gender and date of birth, either of which may be unknown; used to work out
    /// categories and check class requirements.
    /// </summary>
    public struct GenderDateOfBirth
    {
        public GenderDateOfBirth(Gender? gender, Date? dateOfBirth)
            : this()
        {
            Gender = gender;
            DateOfBirth = dateOfBirth;
        }

        public Gender? Gender { get; private set; }

        public Date? DateOfBirth { get; private set; }
    }
}
