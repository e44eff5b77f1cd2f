/*
 * Enumerations shared by the game's screens for gameplay state, game modes, menu choices,
 * difficulty, control schemes, multiplayer setup and editable colours.
 */
namespace AsteroidHunter {
    enum GameplayStatus 
    { 
        Playing, 
        StartBuildingLevel, BuildingLevel
    }
    
    internal enum GameMode 
    { Normal, SuperHealth }
    
    public enum GuideStates 
    { None, Requested, Pending }

    public enum Choice 
    { NONE, YES, NO }

    public enum DifficultyLevel { ROOKIE, AVERAGE, EXPERT, MASTER }

    /// <summary>
    /// LAST has no case in ControllerScreen.Update, so selecting it leaves the stick help labels
    /// unchanged.
    /// </summary>
    public enum ThumbControlSchemes 
    { LEFT_THUMB_AIMS, RIGHT_THUMB_AIMS, LAST }
    /// <summary>
    /// The same holds for LAST here and the trigger labels.
    /// </summary>
    public enum TriggerControlSchemes 
    { TRIGGER_THRUST, TRIGGER_VERTICAL, LAST }
    
    enum MultiplayerGameType { Coop, DeathMatch }

    enum ReticleType { ShapeRound, ShapeX, ShapeV }

    enum SlotState { Empty, ShipSelection, ControlSettings, Ready }

    /// <summary>
    /// The colours the colour chooser edits, in the order of its ItemNames.
    /// </summary>
    enum KeyColor
    {
        STATIC_ASTEROID, BIG_ASTEROID, SMALL_ASTEROID, PICKUP_FULLSHIELD, PICKUP_FASTLOADER,
        PICKUP_FASTBULLET, PICKUP_MULTIFIRE, PICKUP_LARGEBULLET, PICKUP_MISSILES
    }
}
