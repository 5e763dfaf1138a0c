using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Chat;
