namespace GolfMini
{
    public interface IProduct
    {
        int Id { get; set; }
        string Name { get; set; }
    }

    public interface ISilverPricedProduct : IProduct
    {
        int SilverCreditsPrice { get; set; }
    }

    public interface IGoldPricedProduct : IProduct
    {
        int GoldCreditsPrice { get; set; }
    }

    /// <summary>
    /// A product bought through the platform store (in-app purchase).
    /// </summary>
    public interface IIapProduct : IProduct
    {
        string GooglePlayProductId { get; set; }
    }
}
