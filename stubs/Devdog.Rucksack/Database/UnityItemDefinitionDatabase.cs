// Stand-in for Devdog.Rucksack.Database: the item definition database asset and Identifier.
using System;
using System.Collections.Generic;
using Devdog.Rucksack.Items;
using UnityEngine;

namespace Devdog.Rucksack.Database
{
    public struct Identifier
    {
        public Guid guid;

        public Identifier(Guid guid)
        {
            this.guid = guid;
        }
    }

    public class UnityItemDefinitionDatabase : ScriptableObject
    {
        public List<UnityItemDefinition> items = new List<UnityItemDefinition>();

        public Result<UnityItemDefinition> Get(Identifier identifier)
        {
            foreach (var item in items)
                if (item != null && item.ID == identifier.guid)
                    return item;
            return new Result<UnityItemDefinition>(null, new Error("No item definition with ID " + identifier.guid));
        }
    }
}
