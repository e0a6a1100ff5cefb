// Initialisation state of a PayImplement; PaymentManager.Pay re-inits on InitFailue and waits while Initing.
public enum PayImplementState
{
    Initing,
    InitSuccess,
    InitFailue
}
