// Pet skill kind (column 4 of the PetData table), numbered as UIPetList shows them: 1 a charging pet
// (fills from a block colour in a level, then gives its item), 2 a passive one; 0 is a pet that
// gives rewards (challenge tickets, extra steps) and is named nowhere in the code.
public enum PetType
{
    PetType_Initiative = 1,
    PetType_Passive = 2,
}
