/*
 * Contract for sending commands and queries. A query's request type must implement
 * IAppQueryRequest<TResponse>, so the request type fixes the response type.
 */
using CalsaTra.ServiceContracts.Messaging;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infra.ServiceCommunication;

public interface IMessagingClient
{
    Task Command<TRequest>(TRequest message, CancellationToken ct = default)
        where TRequest : IAppCommand;

    Task<TResponse> Query<TRequest, TResponse>(TRequest message, CancellationToken ct = default)
        where TRequest : IAppQueryRequest<TResponse>;
}
