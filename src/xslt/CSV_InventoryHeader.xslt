<?xml version="1.0" encoding="utf-8"?>
<!-- The head of the inventory CSV. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:param name="outputdate"/>

  <xsl:template match="/">
    <xsl:value-of select="concat('インベントリ一覧,', $outputdate, '&#13;&#10;')"/>
    <xsl:text>区分,デバイス名,タグ,Apple ID,電話番号,IMEI,シリアル番号,iOS バージョン,UDID,取得日時&#13;&#10;</xsl:text>
  </xsl:template>
</xsl:stylesheet>
