using System;
using Autofac;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Infra.Boot.Native;
using CalsaTra.Common.Infra.Communication;
using Microsoft.Extensions.Logging;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;

namespace CalsaTra.Common.Infra.Boot.Extensions
{
    public static class NcpContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the pipe messaging of this process: its own pipe (serviceName), served by
        /// PipeHost, and the pipes of the other processes (clients) that queries and published
        /// events go to. isDebug lets the pipe layer's debug messages into the log.
        /// </summary>
        public static void RegisterNcp(this ContainerBuilder builder, PipePublicName serviceName, PipePublicName[] clients, bool isDebug)
        {
            builder.Register(c => new NcpLoggerFactory(c.Resolve<Func<ILog>>(), isDebug)).As<ILoggerFactory>().SingleInstance();
            if (OperatingSystem.IsWindows())
            {
                builder.RegisterType<NcpLoadNativeFiles>().As<ILoadNativeFiles>().SingleInstance();
            }

            builder.RegisterInstance(new NamedPipeServer(serviceName));
            builder.RegisterType<PipeHost>().SingleInstance();
            builder.Register(c => new PipeEndpoint(clients, c.Resolve<ClientStreamPool>(), c.Resolve<ILoggerFactory>()))
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ClientStreamPool>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<KeyStorage>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MessageCipher>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
