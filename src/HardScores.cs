// Entries of CapsConfig.HardScoresMap. EasyScore and HardScore are the thresholds of
// LocalUser.GetHardLevel; the rest are events that LocalUser.ChangeHardScore scores. The value
// indexes LocalUser.HardScoresCountArray (25 slots); 2..18 are the in-level events that stop
// counting after stage 12, so the challenge results come after them.
public enum HardScores
{
    EasyScore,
    HardScore,
    FastAct1,
    FastAct2,
    SlowAct1,
    SlowAct2,
    WrongMove,
    WrongMoves,
    WrongCollectColor,
    WrongCollectIce,
    WrongCollectNut,
    FoundBombs,
    KeepGettingBombs,
    MissBomb,
    NoBomb,
    NoMoreMove,
    FastPassLevel,
    Challenge20 = 19,
    Challenge100,
}
