namespace TaldaRio
{
    /// <summary>
    /// Anything a payment system sells; products are compared by value (dictionary keys).
    /// </summary>
    public interface IProduct
    {
    }

    /// <summary>
    /// Self-referencing generics tie each product type to its own payment system.
    /// </summary>
    public interface IProduct<TPaymentSystem, TProduct> : IProduct
        where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
        where TProduct : IProduct<TPaymentSystem, TProduct>
    {
    }
}
