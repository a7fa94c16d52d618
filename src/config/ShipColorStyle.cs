/*
 * Ship colour styles, numbered 0 to 6 in declaration order.
 */
namespace aldetor.config {
    public enum ShipColorStyle {
        Black = 0,
        Blue = 1,
        Green = 2,
        Grey = 3,
        Red = 4,
        Yellow = 5,
        Purple = 6,
    }
}
