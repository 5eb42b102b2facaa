<?xml version="1.0" encoding="utf-8"?>
<!-- The rule form: one row per setting of the source (a device or the master), with the inputs
     that SaveMaster reads: {key}_full, {key}_part with {key}_match and {key}_text, {key}_dupe,
     {key}_create, and {key}_option naming the further attributes sent as {key}_{attribute}.
     A key is the path of the setting, A/B, with A_2 for the second A. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>

  <xsl:template match="/Root">
    <xsl:apply-templates select="*[name() != 'MasterInfo']"/>
    <!-- the settings of conf/default.xml that the source lacks, to be created -->
    <xsl:variable name="source" select="."/>
    <xsl:for-each select="document('../conf/default.xml')/Root/*">
      <xsl:variable name="n" select="name()"/>
      <xsl:if test="not($source/*[name() = $n])">
        <tr>
          <td><xsl:value-of select="name()"/></td>
          <td><xsl:value-of select="concat('(', ., ')')"/></td>
          <td><input type="checkbox" name="{name()}_full" value="FullMatch"/></td>
          <td/>
          <td/>
          <td><input type="checkbox" name="{name()}_create" value="true"/></td>
          <td/>
        </tr>
      </xsl:if>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="*">
    <xsl:param name="prefix"/>
    <xsl:variable name="n" select="name()"/>
    <xsl:variable name="i" select="count(preceding-sibling::*[name() = $n]) + 1"/>
    <xsl:variable name="key">
      <xsl:value-of select="concat($prefix, $n)"/>
      <xsl:if test="$i > 1"><xsl:value-of select="concat('_', $i)"/></xsl:if>
    </xsl:variable>
    <xsl:variable name="rule" select="string(@rule)"/>
    <tr>
      <td><xsl:value-of select="$key"/></td>
      <td><xsl:if test="not(*)"><xsl:value-of select="."/></xsl:if></td>
      <td>
        <input type="checkbox" name="{$key}_full" value="FullMatch">
          <xsl:if test="starts-with($rule, 'Full')"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
        </input>
      </td>
      <td>
        <xsl:if test="not(*)">
          <input type="checkbox" name="{$key}_part" value="true">
            <xsl:if test="starts-with($rule, 'Front') or starts-with($rule, 'Rear')"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
          </input>
          <select name="{$key}_match">
            <option value="FrontMatch">前方一致</option>
            <option value="RearMatch">
              <xsl:if test="starts-with($rule, 'Rear')"><xsl:attribute name="selected">selected</xsl:attribute></xsl:if>
              <xsl:text>後方一致</xsl:text>
            </option>
          </select>
          <input type="text" name="{$key}_text" value="{@compare}"/>
        </xsl:if>
      </td>
      <td>
        <input type="checkbox" name="{$key}_dupe" value="true">
          <xsl:if test="@unique = 'true'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
        </input>
      </td>
      <td><input type="checkbox" name="{$key}_create" value="true"/></td>
      <td>
        <xsl:choose>
          <!-- a container: the method of Diff that compares it -->
          <xsl:when test="*">
            <input type="hidden" name="{$key}_option" value="method"/>
            <select name="{$key}_method">
              <option value="">-</option>
              <xsl:call-template name="method"><xsl:with-param name="value">ArrayCheck</xsl:with-param></xsl:call-template>
              <xsl:call-template name="method"><xsl:with-param name="value">ArrayCheckOrder</xsl:with-param></xsl:call-template>
              <xsl:call-template name="method"><xsl:with-param name="value">TripleClickCheck</xsl:with-param></xsl:call-template>
              <xsl:call-template name="method"><xsl:with-param name="value">ContainerPosition</xsl:with-param></xsl:call-template>
              <xsl:call-template name="method"><xsl:with-param name="value">MatchWithSibling</xsl:with-param></xsl:call-template>
              <xsl:call-template name="method"><xsl:with-param name="value">MatchWithSibling2</xsl:with-param></xsl:call-template>
            </select>
          </xsl:when>
          <!-- a value in an item of a container: the sibling that identifies the item -->
          <xsl:when test="count(ancestor::*) &gt;= 3">
            <input type="hidden" name="{$key}_option" value="sibling"/>
            <input type="text" name="{$key}_sibling" value="{@sibling}"/>
          </xsl:when>
        </xsl:choose>
      </td>
    </tr>
    <xsl:apply-templates select="*">
      <xsl:with-param name="prefix" select="concat($key, '/')"/>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template name="method">
    <xsl:param name="value"/>
    <option value="{$value}">
      <xsl:if test="@method = $value"><xsl:attribute name="selected">selected</xsl:attribute></xsl:if>
      <xsl:value-of select="$value"/>
    </option>
  </xsl:template>
</xsl:stylesheet>
