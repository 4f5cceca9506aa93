using System;
using CalsaTra.Common.Domain.Log;

#nullable enable
namespace CalsaTra.Infrastructure.Os
{
    public interface ICurrentOsUsername
    {
        string Username { get; }
    }

    public class CurrentOsUsername : ICurrentOsUsername
    {
        private string? _username;

        public string Username => _username ?? (_username = Environment.UserDomainName + "\\" + Environment.UserName);
    }
}
