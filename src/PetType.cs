// Pet skill kind (column 4 of the PetData table): an initiative pet charges from a block colour and
// then gives its item; a passive pet works without charging.
public enum PetType
{
    PetType_Initiative,
    PetType_Passive,
}
