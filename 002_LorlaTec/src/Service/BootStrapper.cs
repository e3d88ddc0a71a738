using Autofac;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Protocols;
using System;
using System.Collections.Generic;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace LorlaTec.Service
{
    /// <summary>
    /// The program's container. BMS, ConfigManager, TaskManager and every view model are single
    /// instances, so every screen and protocol class sees the same objects. Every CommunicationLink class
    /// in the build is a single instance named by its class name and by each protocol enum member that
    /// names it, so Resolve&lt;CommunicationLink&gt;(ConfigManager.SelectedProtocolName) finds it.
    /// </summary>
    public static class BootStrapper
    {
        private static readonly object sync = new object();
        private static IContainer container;
        private static readonly List<string> protocolNames = new List<string>();

        /// <summary>
        /// The protocol enum member names that name a link class in the build, in enum order.
        /// </summary>
        public static IReadOnlyList<string> ProtocolNames
        {
            get
            {
                Start();
                return protocolNames;
            }
        }

        /// <summary>
        /// Builds the container once; later calls do nothing.
        /// </summary>
        public static void Start()
        {
            lock (sync)
            {
                if (container != null)
                {
                    return;
                }
                var builder = new ContainerBuilder();
                builder.RegisterType<BMS>().SingleInstance();
                builder.RegisterType<ConfigManager>().SingleInstance();
                builder.RegisterType<TaskManager>().SingleInstance();
                Type[] types = typeof(BootStrapper).Assembly.GetTypes();
                foreach (Type viewModel in types.Where(t => t.IsClass && !t.IsAbstract && t.Namespace != null
                    && t.Namespace.StartsWith("LorlaTec.ViewModel") && typeof(GalaSoft.MvvmLight.ViewModelBase).IsAssignableFrom(t)))
                {
                    // A view model that has a parameterless constructor is made through it, as a view would make
                    // it (MainViewModel's cleans the old logs); the others get their services from the container.
                    var registration = builder.RegisterType(viewModel).SingleInstance();
                    if (viewModel.GetConstructor(Type.EmptyTypes) != null)
                    {
                        registration.UsingConstructor(Type.EmptyTypes);
                    }
                }
                RegisterLinks(builder, types);
                container = builder.Build();
            }
        }

        private static string Normalize(string name) => Regex.Replace(name ?? string.Empty, "[^A-Za-z0-9]", string.Empty).ToUpperInvariant();

        /// <summary>
        /// A protocol enum member names the class whose name matches it once punctuation is dropped: the
        /// member itself, the member with its version's ".0" restored (TALREBEX_232_CP_V1 names
        /// TALREBEX_232_CP_V10, TALREBEX_232_BP_KX_V1FFFF names TALREBEX_232_BP_KX_V10_FFFF), or its Description text.
        /// </summary>
        private static void RegisterLinks(ContainerBuilder builder, Type[] types)
        {
            var links = types.Where(t => t.IsClass && !t.IsAbstract && typeof(CommunicationLink).IsAssignableFrom(t)).ToList();
            var names = links.ToDictionary(t => t, t => new List<string> { t.Name });
            var byNormalName = new Dictionary<string, Type>();
            foreach (Type link in links)
            {
                // Protocols/ is built before the older Protocals/ copies, so a name in both keeps the newer class.
                string key = Normalize(link.Name);
                if (!byNormalName.ContainsKey(key) || (link.Namespace ?? string.Empty).StartsWith("LorlaTec.Protocols"))
                {
                    byNormalName[key] = link;
                }
            }
            var enums = new[] { typeof(_232ProtocalTypeEnum), typeof(_485ProtocalTypeEnum), typeof(ModbusProtocalTypeEnum), typeof(CANProtocalTypeEnum) };
            foreach (Type protocolEnum in enums)
            {
                foreach (FieldInfo member in protocolEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    string description = member.GetCustomAttribute<DescriptionAttribute>()?.Description;
                    Type link = new[] { Normalize(member.Name), Regex.Replace(Normalize(member.Name), "(V[0-9]+)([A-Z]*)$", "${1}0$2"), Normalize(description) }
                        .Where(byNormalName.ContainsKey).Select(k => byNormalName[k]).FirstOrDefault();
                    if (link == null)
                    {
                        continue;
                    }
                    if (!names[link].Contains(member.Name))
                    {
                        names[link].Add(member.Name);
                    }
                    if (!protocolNames.Contains(member.Name))
                    {
                        protocolNames.Add(member.Name);
                    }
                }
            }
            foreach (Type link in links)
            {
                var registration = builder.RegisterType(link).AsSelf().SingleInstance();
                foreach (string name in names[link])
                {
                    registration.Named<CommunicationLink>(name);
                }
            }
        }

        private static IContainer Container
        {
            get
            {
                Start();
                return container;
            }
        }

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        public static T Resolve<T>(string name)
        {
            return Container.ResolveNamed<T>(name);
        }

        /// <summary>
        /// The name passed as the one item of an array, as BS_PACE_485_KY_V10 writes it.
        /// </summary>
        public static T Resolve<T>(object[] name)
        {
            return Resolve<T>((string)name[0]);
        }

        public static bool IsRegistered<T>(string name)
        {
            return !string.IsNullOrEmpty(name) && Container.IsRegisteredWithName<T>(name);
        }

        /// <summary>
        /// Disposes the container and the single instances it made; TaskManager closes the serial link.
        /// </summary>
        public static void Stop()
        {
            lock (sync)
            {
                if (container == null)
                {
                    return;
                }
                container.Dispose();
                container = null;
                protocolNames.Clear();
            }
        }
    }
}
