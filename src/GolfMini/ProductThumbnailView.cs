using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// One product tile of ProductsView (also its details panel): name, amount (bag capacity or
    /// credits given), price, stock, ownership mark and, for balls, a textured 3D ball.
    /// </summary>
    public class ProductThumbnailView : MonoBehaviour
    {
        public Text NameText;
        public Text AmountText;
        public Text PriceText;
        public Text StockText;
        public GameObject OwnedMark;
        public MeshRenderer Ball;
        public Button Button;
    }
}
