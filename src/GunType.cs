/*
 * Gun kinds that getGunType matches item string ids to, NULL otherwise.
 */
namespace gunmod
{
    enum GunType
    {
        NULL = 0,
        步枪 = 1,
        三眼神铳 = 2,
        简易火铳 = 3,
        双管步枪 = 4,
    }

}
