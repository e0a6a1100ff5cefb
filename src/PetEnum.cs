// Pet ids (column 0 of the PetData table). None (0) marks an empty challenge slot; the pets run
// upwards from Pet_Goat in the order they unlock (PetManager.UnlockNormalPet walks that range).
public enum PetEnum
{
    None,
    Pet_Goat,
    Pet_Bear,
    Pet_Octopus,
    Pet_Duck,
    Pet_Crocodile,
    Pet_Joke,
    Pet_Rabbit,
    Pet_Pirate,
    Pet_Anole1,
    Pet_Anole2,
    Pet_Anole3,
    Pet_Anole4,
    Pet_Anole5,
    Pet_ChallengeScore,
}
