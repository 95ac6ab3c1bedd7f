namespace MHairStyleStudio
{
    /// <summary>
    /// Drawing layers of the track scene, 1 to 16 as the game uses them; a lower number is drawn
    /// in front. The scene backgrounds are the game's sky layers 12 to 16.
    /// </summary>
    public enum Layer
    {
        Interface = 1,
        Interface2 = 2,
        PlayerHUDText = 3,
        PlayerHUDTower = 4,
        Player1 = 5,
        Player2 = 6,
        Player3 = 7,
        Player4 = 8,
        Player5 = 9,
        BackgroundDarkening = 10,
        BackgroundSprites = 11,
        SceneBackground1 = 12,
        SceneBackground2 = 13,
        SceneBackground3 = 14,
        SceneBackground4 = 15,
        SceneBackground5 = 16
    }
}
