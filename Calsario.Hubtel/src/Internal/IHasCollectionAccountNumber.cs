namespace Calsario.Hubtel.Internal;

/// <summary>Options that name a default Hubtel collection account.</summary>
internal interface IHasCollectionAccountNumber
{
    string CollectionAccountNumber { get; }
}
