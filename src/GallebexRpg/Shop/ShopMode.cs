namespace GallebexRpg.Shop
{
    /// <summary>
    /// Shop modes for merchant interactions
    /// </summary>
    public enum ShopMode
    {
        /// <summary>
        /// Both covers the two other modes together, so a check for either trade direction must
        /// accept it too.
        /// </summary>
        SellToPlayer,    // Merchant sells items to player
        BuyFromPlayer,   // Merchant buys items from player
        Both             // Both buy and sell
    }
}
