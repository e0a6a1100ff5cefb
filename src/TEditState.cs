// Tool of the stage editor (GlobalVars.EditState).
public enum TEditState
{
    Normal,
    ChangeColor,
    ChangeSpecial,
    EditStageGrid,
    EditRope,
    EditPortal,
    EditPortalTransporter,
    DelPortal,
    Eat,
}
