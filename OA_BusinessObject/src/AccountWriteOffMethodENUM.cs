/*
 * Four write-off methods, numbered 0 to 3, with None as the default value.
 */
namespace OA_BusinessObject {
    public enum AccountWriteOffMethodENUM { 
        None,
        FIFO,
        LIFO,
        Avarage
    }
}
