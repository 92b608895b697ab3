/*
 * Helpers for mini-game item types. They keep cached read-only lists of every ItemType and of the
 * fruit types. They map each fruit to its spoiled counterpart and each type to its category.
 * MiniGame01Config.PickItemType uses FruitValues and ToSpoiledType when it chooses what to spawn.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Domain.MiniGame01
{
    public static class ItemTypeExt
    {
        /// <summary>
        /// Enum.GetValues returns the values sorted by value; AsReadOnly wraps the array so callers
        /// cannot change the shared list.
        /// </summary>
        public static readonly ReadOnlyCollection<ItemType> Values = Array.AsReadOnly((ItemType[])Enum.GetValues(typeof(ItemType)));
        
        /// <summary>
        /// Must stay below Values, because static field initializers run in textual order. Above
        /// it, Values would still be null and type initialization would throw.
        /// </summary>
        public static readonly ReadOnlyCollection<ItemType> FruitValues = Array.AsReadOnly(Values.Where(v => ToItemCategory(v) == ItemCategory.Fruit).ToArray());

        /// <summary>
        /// Maps each of the seven fruits to its spoiled type. Any other input, spoiled types
        /// included, gives None; for example, Apple gives SpoiledApple and Bomb gives None.
        /// </summary>
        public static ItemType ToSpoiledType(this ItemType type)
        {
            switch (type)
            {
                case ItemType.Grape: return ItemType.SpoiledGrape;
                case ItemType.Apple: return ItemType.SpoiledApple;
                case ItemType.Lemon: return ItemType.SpoiledLemon;
                case ItemType.Orange: return ItemType.SpoiledOrange;
                case ItemType.Tomato: return ItemType.SpoiledTomato;
                case ItemType.Blueberry: return ItemType.SpoiledBlueberry;
                case ItemType.Strawberry: return ItemType.SpoiledStrawberry;
            }
            return ItemType.None;
        }

        /// <summary>
        /// Groups types into categories: the seven fruits share Fruit and the seven spoiled types
        /// share SpoiledFruit.
        /// </summary>
        public static ItemCategory ToItemCategory(this ItemType type)
        {
            switch (type)
            {
                case ItemType.None: return ItemCategory.None;
                case ItemType.Time: return ItemCategory.Time;
                case ItemType.Gem: return ItemCategory.Gem;
                case ItemType.X1: return ItemCategory.X1;
                case ItemType.X3: return ItemCategory.X3;
                case ItemType.Bomb: return ItemCategory.Bomb;
                    
                case ItemType.Grape:
                case ItemType.Apple:
                case ItemType.Lemon:
                case ItemType.Orange:
                case ItemType.Tomato:
                case ItemType.Blueberry:
                case ItemType.Strawberry:
                    return ItemCategory.Fruit;

                case ItemType.SpoiledGrape:
                case ItemType.SpoiledApple:
                case ItemType.SpoiledLemon:
                case ItemType.SpoiledOrange:
                case ItemType.SpoiledTomato:
                case ItemType.SpoiledBlueberry:
                case ItemType.SpoiledStrawberry:
                    return ItemCategory.SpoiledFruit;
            }
            // Any ItemType not listed above falls to None, so it never appears in FruitValues.
            return ItemCategory.None;
        }
    }
}
