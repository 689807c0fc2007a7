/*
 * Declares the cash shop catalogue that the Soomla store reads through IStoreAssets: thirty
 * character goods, each a LifetimeVG bought through the platform market at 0.99. String constants
 * hold the item ids, static fields build one VirtualGood per id, and GetGoods hands every one of
 * them to the store in id order from 101 to 130. Currencies, currency packs and categories are all
 * returned empty, so the goods are the store's whole content. Adding a character takes a new id
 * constant, a new item field and an entry in the GetGoods array; an item field left out of that
 * array is not handed to the store by this class.
 */
using UnityEngine;
using Soomla;
using Soomla.Store;

public class CashShopAssets : IStoreAssets
{
    /// <summary>
    /// Item ids run from char_good_101 to char_good_130, one per character, and each is used twice:
    /// as the store item id and as the market product id passed to PurchaseWithMarket. The product
    /// id has to match what is registered with the platform's app store, and each id has to stay
    /// unique across the catalogue, since a repeated id would give two goods the same key.
    /// </summary>
    public const string CHARACTER_LION = "char_good_101";
    public const string CHARACTER_MAN = "char_good_102";
    public const string CHARACTER_MONKEY = "char_good_103";
    public const string CHARACTER_MOUSE = "char_good_104";
    public const string CHARACTER_PIG = "char_good_105";
    public const string CHARACTER_PIG_QUEEN = "char_good_106";
    public const string CHARACTER_PUPPY = "char_good_107";
    public const string CHARACTER_RACOON = "char_good_108";
    public const string CHARACTER_RAT = "char_good_109";
    public const string CHARACTER_SKELETON = "char_good_110";
    public const string CHARACTER_TACO = "char_good_111";
    public const string CHARACTER_UNIGURIUS = "char_good_112";
    public const string CHARACTER_UNIGURIUS_M = "char_good_113";
    public const string CHARACTER_BEAN = "char_good_114";
    public const string CHARACTER_BENI = "char_good_115";
    public const string CHARACTER_BIEL = "char_good_116";
    public const string CHARACTER_BOGGIE = "char_good_117";
    public const string CHARACTER_BOOB = "char_good_118";
    public const string CHARACTER_BROCCOLI = "char_good_119";
    public const string CHARACTER_BUTTERFLY = "char_good_120";
    public const string CHARACTER_DINO = "char_good_121";
    public const string CHARACTER_ETHEREAL = "char_good_122";
    public const string CHARACTER_FEENEY = "char_good_123";
    public const string CHARACTER_FELINE = "char_good_124";
    public const string CHARACTER_FRANK = "char_good_125";
    public const string CHARACTER_GARGANUT = "char_good_126";
    public const string CHARACTER_GR = "char_good_127";
    public const string CHARACTER_GROSSON = "char_good_128";
    public const string CHARACTER_GUARDIAN = "char_good_129";
    /// <summary>
    /// The last id is 130; a new character would take char_good_131, which keeps the numbering in
    /// step with the display names built below.
    /// </summary>
    public const string CHARACTER_HEAVEN = "char_good_130";


    /// <summary>
    /// Each item field follows one pattern: a LifetimeVG, which is owned once bought rather than
    /// used up, with a display name built from the id's number, a description string formed by
    /// appending _des to that name, the id constant, and a PurchaseWithMarket that pairs the same
    /// id with the price. For example char_good_101 gives the name CHARACTER 101 and the
    /// description CHARACTER 101_des. The fields are static and are built when the class is first
    /// used; they can read the ids at that point because the ids are compile-time constants.
    /// </summary>
    public static VirtualGood CHARACTER_LION_ITEM = new LifetimeVG(
        "CHARACTER 101",                         					// name
        "CHARACTER 101_des",                         				// description
        CHARACTER_LION,                      						// item id
        new PurchaseWithMarket(CHARACTER_LION, 0.99));

    /// <summary>
    /// Every item carries the same 0.99 price, and that number is given separately to each
    /// PurchaseWithMarket, so a price change has to be made in each item field.
    /// </summary>
    public static VirtualGood CHARACTER_MAN_ITEM = new LifetimeVG(
        "CHARACTER 102",                         					// name
        "CHARACTER 102_des",                         				// description
        CHARACTER_MAN,                      						// item id
        new PurchaseWithMarket(CHARACTER_MAN, 0.99));

    public static VirtualGood CHARACTER_MONKEY_ITEM = new LifetimeVG(
        "CHARACTER 103",                         					// name
        "CHARACTER 103_des",                         				// description
        CHARACTER_MONKEY,                      						// item id
        new PurchaseWithMarket(CHARACTER_MONKEY, 0.99));

    public static VirtualGood CHARACTER_MOUSE_ITEM = new LifetimeVG(
        "CHARACTER 104",                         					// name
        "CHARACTER 104_des",                         				// description
        CHARACTER_MOUSE,                      						// item id
        new PurchaseWithMarket(CHARACTER_MOUSE, 0.99));

    public static VirtualGood CHARACTER_PIG_ITEM = new LifetimeVG(
        "CHARACTER 105",                         					// name
        "CHARACTER 105_des",                         				// description
        CHARACTER_PIG,                      						// item id
        new PurchaseWithMarket(CHARACTER_PIG, 0.99));

    public static VirtualGood CHARACTER_PIG_QUEEN_ITEM = new LifetimeVG(
        "CHARACTER 106",                         					// name
        "CHARACTER 106_des",                         				// description
        CHARACTER_PIG_QUEEN,                      					// item id
        new PurchaseWithMarket(CHARACTER_PIG_QUEEN, 0.99));

    public static VirtualGood CHARACTER_PUPPY_ITEM = new LifetimeVG(
        "CHARACTER 107",                         					// name
        "CHARACTER 107_des",                         				// description
        CHARACTER_PUPPY,                      						// item id
        new PurchaseWithMarket(CHARACTER_PUPPY, 0.99));

    public static VirtualGood CHARACTER_RACOON_ITEM = new LifetimeVG(
        "CHARACTER 108",                         					// name
        "CHARACTER 108_des",                         				// description
        CHARACTER_RACOON,                      						// item id
        new PurchaseWithMarket(CHARACTER_RACOON, 0.99));

    public static VirtualGood CHARACTER_RAT_ITEM = new LifetimeVG(
        "CHARACTER 109",                         					// name
        "CHARACTER 109_des",                         				// description
        CHARACTER_RAT,                      						// item id
        new PurchaseWithMarket(CHARACTER_RAT, 0.99));

    public static VirtualGood CHARACTER_SKELETON_ITEM = new LifetimeVG(
        "CHARACTER 110",                         					// name
        "CHARACTER 110_des",                         				// description
        CHARACTER_SKELETON,                      					// item id
        new PurchaseWithMarket(CHARACTER_SKELETON, 0.99));

    public static VirtualGood CHARACTER_TACO_ITEM = new LifetimeVG(
        "CHARACTER 111",                         					// name
        "CHARACTER 111_des",                         				// description
        CHARACTER_TACO,                      						// item id
        new PurchaseWithMarket(CHARACTER_TACO, 0.99));

    public static VirtualGood CHARACTER_UNIGURIUS_ITEM = new LifetimeVG(
        "CHARACTER 112",                         					// name
        "CHARACTER 112_des",                         				// description
        CHARACTER_UNIGURIUS,                      					// item id
        new PurchaseWithMarket(CHARACTER_UNIGURIUS, 0.99));

    /// <summary>
    /// Ids 112 and 113 are two separate goods, each with its own id and its own purchase, so owning
    /// one of them does not count as owning the other.
    /// </summary>
    public static VirtualGood CHARACTER_UNIGURIUS_M_ITEM = new LifetimeVG(
        "CHARACTER 113",                         					// name
        "CHARACTER 113_des",                         				// description
        CHARACTER_UNIGURIUS_M,                      				// item id
        new PurchaseWithMarket(CHARACTER_UNIGURIUS_M, 0.99));

    public static VirtualGood CHARACTER_BEAN_ITEM = new LifetimeVG(
        "CHARACTER 114",                         					// name
        "CHARACTER 114_des",                         				// description
        CHARACTER_BEAN,                      						// item id
        new PurchaseWithMarket(CHARACTER_BEAN, 0.99));

    public static VirtualGood CHARACTER_BENI_ITEM = new LifetimeVG(
        "CHARACTER 115",                         					// name
        "CHARACTER 115_des",                         				// description
        CHARACTER_BENI,                      						// item id
        new PurchaseWithMarket(CHARACTER_BENI, 0.99));

    public static VirtualGood CHARACTER_BIEL_ITEM = new LifetimeVG(
        "CHARACTER 116",                         					// name
        "CHARACTER 116_des",                         				// description
        CHARACTER_BIEL,                      						// item id
        new PurchaseWithMarket(CHARACTER_BIEL, 0.99));

    public static VirtualGood CHARACTER_BOGGIE_ITEM = new LifetimeVG(
        "CHARACTER 117",                         					// name
        "CHARACTER 117_des",                         				// description
        CHARACTER_BOGGIE,                      						// item id
        new PurchaseWithMarket(CHARACTER_BOGGIE, 0.99));

    public static VirtualGood CHARACTER_BOOB_ITEM = new LifetimeVG(
        "CHARACTER 118",                         					// name
        "CHARACTER 118_des",                         				// description
        CHARACTER_BOOB,                      						// item id
        new PurchaseWithMarket(CHARACTER_BOOB, 0.99));

    public static VirtualGood CHARACTER_BROCCOLI_ITEM = new LifetimeVG(
        "CHARACTER 119",                         					// name
        "CHARACTER 119_des",                         				// description
        CHARACTER_BROCCOLI,                      					// item id
        new PurchaseWithMarket(CHARACTER_BROCCOLI, 0.99));

    public static VirtualGood CHARACTER_BUTTERFLY_ITEM = new LifetimeVG(
        "CHARACTER 120",                         					// name
        "CHARACTER 120_des",                         				// description
        CHARACTER_BUTTERFLY,                      					// item id
        new PurchaseWithMarket(CHARACTER_BUTTERFLY, 0.99));

    public static VirtualGood CHARACTER_DINO_ITEM = new LifetimeVG(
        "CHARACTER 121",                         					// name
        "CHARACTER 121_des",                         				// description
        CHARACTER_DINO,                      						// item id
        new PurchaseWithMarket(CHARACTER_DINO, 0.99));

    public static VirtualGood CHARACTER_ETHEREAL_ITEM = new LifetimeVG(
        "CHARACTER 122",                         					// name
        "CHARACTER 122_des",                         				// description
        CHARACTER_ETHEREAL,                      					// item id
        new PurchaseWithMarket(CHARACTER_ETHEREAL, 0.99));

    public static VirtualGood CHARACTER_FEENEY_ITEM = new LifetimeVG(
        "CHARACTER 123",                         					// name
        "CHARACTER 123_des",                         				// description
        CHARACTER_FEENEY,                      						// item id
        new PurchaseWithMarket(CHARACTER_FEENEY, 0.99));

    public static VirtualGood CHARACTER_FELINE_ITEM = new LifetimeVG(
        "CHARACTER 124",                         					// name
        "CHARACTER 124_des",                         				// description
        CHARACTER_FELINE,                      						// item id
        new PurchaseWithMarket(CHARACTER_FELINE, 0.99));

    public static VirtualGood CHARACTER_FRANK_ITEM = new LifetimeVG(
        "CHARACTER 125",                         					// name
        "CHARACTER 125_des",                         				// description
        CHARACTER_FRANK,                      						// item id
        new PurchaseWithMarket(CHARACTER_FRANK, 0.99));

    public static VirtualGood CHARACTER_GARGANUT_ITEM = new LifetimeVG(
        "CHARACTER 126",                         					// name
        "CHARACTER 126_des",                         				// description
        CHARACTER_GARGANUT,                      					// item id
        new PurchaseWithMarket(CHARACTER_GARGANUT, 0.99));

    public static VirtualGood CHARACTER_GR_ITEM = new LifetimeVG(
        "CHARACTER 127",                         					// name
        "CHARACTER 127_des",                         				// description
        CHARACTER_GR,                      							// item id
        new PurchaseWithMarket(CHARACTER_GR, 0.99));

    public static VirtualGood CHARACTER_GROSSON_ITEM = new LifetimeVG(
        "CHARACTER 128",                         					// name
        "CHARACTER 128_des",                         				// description
        CHARACTER_GROSSON,                      					// item id
        new PurchaseWithMarket(CHARACTER_GROSSON, 0.99));

    public static VirtualGood CHARACTER_GUARDIAN_ITEM = new LifetimeVG(
        "CHARACTER 129",                         					// name
        "CHARACTER 129_des",                         				// description
        CHARACTER_GUARDIAN,                      					// item id
        new PurchaseWithMarket(CHARACTER_GUARDIAN, 0.99));

    /// <summary>
    /// The thirtieth and last item; GetGoods lists it at the end, matching the id order.
    /// </summary>
    public static VirtualGood CHARACTER_HEAVEN_ITEM = new LifetimeVG(
        "CHARACTER 130",                         					// name
        "CHARACTER 130_des",                         				// description
        CHARACTER_HEAVEN,                      						// item id
        new PurchaseWithMarket(CHARACTER_HEAVEN, 0.99));

    /// <summary>
    /// Reports a fixed version of 0 for the whole catalogue; the number stays the same when items
    /// are added, removed or repriced.
    /// </summary>
    public int GetVersion()
    {
        return 0;
    }

    /// <summary>
    /// Returns an empty array rather than null, so the store receives a valid list with no virtual
    /// currencies; every item here is bought through the market, not with in-game coins.
    /// </summary>
    public VirtualCurrency[] GetCurrencies()
    {
        return new VirtualCurrency[]{};
    }

    /// <summary>
    /// Builds a new array on each call, but each entry is the same static VirtualGood instance as
    /// its field, so state set on an item through this array is also seen through the field. The
    /// thirty entries follow id order 101 to 130 and each item appears exactly once.
    /// </summary>
    public VirtualGood[] GetGoods()
    {
        // An item field missing from this list stays out of the catalogue given to the store even
        // though the field exists; a field listed twice would hand the same good over twice.
        return new VirtualGood[] {CHARACTER_LION_ITEM, CHARACTER_MAN_ITEM, CHARACTER_MONKEY_ITEM,
            CHARACTER_MOUSE_ITEM, CHARACTER_PIG_ITEM, CHARACTER_PIG_QUEEN_ITEM,CHARACTER_PUPPY_ITEM, CHARACTER_RACOON_ITEM,
            CHARACTER_RAT_ITEM, CHARACTER_SKELETON_ITEM, CHARACTER_TACO_ITEM,CHARACTER_UNIGURIUS_ITEM, CHARACTER_UNIGURIUS_M_ITEM,
            CHARACTER_BEAN_ITEM, CHARACTER_BENI_ITEM, CHARACTER_BIEL_ITEM,CHARACTER_BOGGIE_ITEM, CHARACTER_BOOB_ITEM,
            CHARACTER_BROCCOLI_ITEM, CHARACTER_BUTTERFLY_ITEM, CHARACTER_DINO_ITEM,CHARACTER_ETHEREAL_ITEM, CHARACTER_FEENEY_ITEM,
            CHARACTER_FELINE_ITEM, CHARACTER_FRANK_ITEM, CHARACTER_GARGANUT_ITEM,CHARACTER_GR_ITEM, CHARACTER_GROSSON_ITEM,
            CHARACTER_GUARDIAN_ITEM, CHARACTER_HEAVEN_ITEM  };
    }

    /// <summary>
    /// No currency packs, since there are no currencies for them to fill; the empty array keeps the
    /// result non-null.
    /// </summary>
    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        return new VirtualCurrencyPack[] {};
    }

    /// <summary>
    /// No categories are defined, so the goods are not grouped for the store; again an empty array
    /// rather than null.
    /// </summary>
    public VirtualCategory[] GetCategories()
    {
        return new VirtualCategory[] { };
    }
}
