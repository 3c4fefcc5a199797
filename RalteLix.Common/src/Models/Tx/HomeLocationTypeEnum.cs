namespace RalteLix.Common.Models.Tx
{
    public enum HomeLocationTypeEnum
    {
        /// <summary>
        /// Negative values mark absence; NotSet and UserNotSet are distinct unset states.
        /// </summary>
        Custom = 1,
        SupportedClub = 0,
        NotSet = -1,
        UserNotSet = -2,

        /// <summary>
        /// Other names the app uses: Coordinates is a custom point, Ground is the supported club's
        /// ground.
        /// </summary>
        Coordinates = Custom,
        Ground = SupportedClub,
    }
}
