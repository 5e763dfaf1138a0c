/*
 * Creates a tag from the request's name, colour and icon via Tag.Create, adds it, commits, and
 * returns the new tag's Guid. Any rule on the name belongs to Tag.Create; the handler adds no
 * check of its own.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Tags.Commands.CreateTag;

public class CreateTagCommandHandler : IRequestHandler<CreateTagCommand, Guid>
{
    private readonly ITagRepository _tagRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateTagCommandHandler(ITagRepository tagRepository, IUnitOfWork unitOfWork)
    {
        _tagRepository = tagRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateTagCommand command, CancellationToken cancellationToken)
    {
        var tag = Tag.Create(command.Request.Name, command.Request.Color, command.Request.Icon);

        await _tagRepository.AddAsync(tag, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return tag.Id.Value;
    }
}
