/*
 * Looks up unit head sprites through the enum name, so seller resolves to unit_seller_crop.
 */
using UnityEngine;

public class UnitsHeadsStorage : SpriteHolder {
    public enum Head {
        None,
        bill,
        coin,
        deadahead,
        fuel,
        radio,
        seller,
        spin
    }

    public Sprite GetSprite(Head head) {
        return this.GetSprite("unit_{0}_crop", head);
    }
}
