using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrivaVo.Common.Interface
{

    /// <summary>
    /// PrinterParameter binds Initialize, Finalize, CreateData, ReadData and the JsonResourceList
    /// overload of UpdateData to one instance in its constructor. It waits with .Result on
    /// Initialize, ReadData and UpdateData, so a task that can only complete on the calling thread
    /// never finishes. Initialize receives the key column and the other columns separately, each as
    /// a Title with DataType TEXT. For UpdateData, PrinterParameter passes the parameter key as
    /// SubTitle and the value as Data.
    /// </summary>
    public interface ILocalResourceAccessor
    {
        #region リソース関係
        /// <summary>
        /// 初期化する
        /// </summary>
        /// <param name="title">テーブル名</param>
        /// <param name="primaryResourceLists">主キー</param>
        /// <param name="resourceLists">タイトル詳細（PKは外して）</param>
        /// <returns></returns>
        public Task<bool> Initialize(string title, ResourceList primaryResourceLists, ResourceList resourceLists);

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public Task<bool> Finalize(string title);

        /// <summary>
        /// ResourceListを取得する
        /// </summary>
        /// <param name="title">取得したい記事のResourceList</param>
        /// <returns></returns>
        public Task<ResourceList> GetResourceTitle(string title);

        /// <summary>
        /// 指定したリソースリストを書き換える
        /// </summary>
        /// <param name="title">更新したいテーブル名</param>
        /// <param name="DropResouceLists">削除したいタイトル</param>
        /// <param name="AddResourceListsPrimary">新規リソース：主キー</param>
        /// <param name="AddResourceListData">新規リソース：データ部分</param>
        /// <returns></returns>
        public Task<bool> UpdateResource(string title, ResourceList DropResouceLists,  ResourceList AddResourceListsPrimary, ResourceList AddResourceListData);
        #endregion

        /// <summary>
        /// 新規のデータを作成する
        /// </summary>
        /// <param name="title">作成したいリソースのタイトル</param>
        /// <param name="resourceLists">主データ</param>
        /// <returns>成否</returns>
        public Task<bool> CreateData(string title, ResourceList resourceLists);

        /// <summary>
        /// 指定したラベルのリソースを更新する
        /// </summary>
        /// <param name="title">更新したいリソースのタイトル</param>
        /// <param name="particular">特定指定</param>
        /// <param name="resourceLists">リソースリスト</param>
        /// <returns>成否</returns>
        public Task<bool> UpdateData(string title, ResourceList particular, ResourceList resourceLists);

        /// <summary>
        /// 指定したラベルのリソースを更新する
        /// </summary>
        /// <param name="title">更新したいリソースのタイトル</param>
        /// <param name="particular">特定指定</param>
        /// <param name="resourceLists">リソースリスト</param>
        /// <returns>成否</returns>
        public Task<bool> UpdateData(string title, ResourceList particular, JsonResourceList resourceLists);

        /// <summary>
        /// 指定したタイトルのリソースを取得する
        /// </summary>
        /// <param name="title">更新したいリソースのタイトル</param>
        /// <param name="particular">特定指定</param>
        /// <returns>更新されたリソースを返却</returns>
        public Task<List<ResourceList>> ReadData(string title, ResourceList particular);

        /// <summary>
        /// 指定したタイトルのリソースを削除する
        /// </summary>
        /// <param name="title">削除したいリソースのタイトル</param>
        /// <param name="particular">特定指定（すべてとしたいときは、空文字を指定すること）</param>
        /// <returns></returns>
        public Task<bool> DeleteData(string title, ResourceList particular);

    }
}
