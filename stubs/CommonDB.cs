// STAND-IN for the CRM server's shared cache of entities: the address book is read from AddressBook.txt
// beside the program, a line an entry: "<EntityType>|<name>|<phone number>".
using System;
using System.IO;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Access.Cache.Shared
{
    public static class CommonDB
    {
        /// <summary>
        /// The address book's entries
        /// </summary>
        public static IEntityItem[] Entries { get; } = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddressBook.txt"))
            .Select(line => line.Split('|'))
            .Where(fields => fields.Length == 3)
            .Select(fields => (IEntityItem)new Entry((EntityType)Enum.Parse(typeof(EntityType), fields[0]), fields[1], fields[2]))
            .ToArray();

        /// <summary>
        /// The cached item of entity; null when it is gone
        /// </summary>
        public static IEntityItem GetEntityItem(IEntityItem entity)
        {
            return Entries.FirstOrDefault(item => item.EntityType == entity.EntityType && item.Name == entity.Name);
        }

        /// <summary>
        /// The entry of a phone number; null when none has it
        /// </summary>
        public static IEntityItem FindByNumber(string number)
        {
            return Entries.FirstOrDefault(item => item.PhoneNumber == number);
        }

        [Serializable]
        private class Entry : IEntityItem
        {
            public Entry(EntityType entityType, string name, string phoneNumber)
            {
                EntityType = entityType;
                Name = name;
                PhoneNumber = phoneNumber;
            }

            public EntityType EntityType { get; private set; }
            public string Name { get; private set; }
            public string PhoneNumber { get; private set; }
        }
    }
}
