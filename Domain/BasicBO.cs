using System.ComponentModel;
using System.Runtime.Serialization;
using DataTransfer.DTO;
using Domain.interfaces;
using Newtonsoft.Json;

namespace Domain
{
    /// <summary>
    /// Base de todos os objetos de negócio: identidade, repositório que os carregou e aviso de alteração.
    /// </summary>
    public class BasicBO : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public byte[] TimeStamp { get; set; }

        [JsonIgnore, IgnoreDataMember]
        public IRepositorio Repositorio { get; set; }

        [JsonIgnore]
        public IdentificadorDTO Identificador
        {
            get { return new IdentificadorDTO(Id, TimeStamp); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
